/*
 * Runs the three AdBlockScripts strings in a test page: first as if on a YouTube host, then after
 * Disable, then on another host. It then compares the state each phase leaves behind. RenderResult
 * writes the page to a temporary folder, runs chromium on it and pulls the result text out of the
 * dumped DOM.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using BroBrowser.Windows.Security;
using Xunit;

namespace BroBrowser.Tests;

/// <summary>Runs the page scripts in headless chromium, the engine WebView2 uses.</summary>
public class AdBlockScriptsTests
{
    [Fact]
    public void ScriptsPruneHideAndSkipOnYouTubeOnlyAndDisableUndoesThem()
    {
        // The $$$ raw string keeps JavaScript braces literal and interpolates only inside triple
        // braces. Each script is serialized to a JSON string literal and run by new Function with
        // a parameter named location, so it sees the given hostname instead of the page's real
        // address. state() resets clicks, so each phase reports only its own clicks.
        var page = $$$"""
            <!DOCTYPE html><meta charset="utf-8">
            <div id="masthead-ad">ad</div>
            <div class="html5-video-player ad-showing"><button class="ytp-ad-skip-button">Skip</button></div>
            <pre id="result"></pre>
            <script>
            let clicks = 0;
            document.querySelector('button').addEventListener('click', () => clicks++);
            const run = (script, hostname) => new Function('location', script)({ hostname });
            const state = () => {
              const parsed = JSON.parse('{"adPlacements":[1],"playerAds":[2],"videoDetails":{}}');
              const hidden = getComputedStyle(document.getElementById('masthead-ad')).display === 'none';
              const found = `pruned=${!('adPlacements' in parsed) && !('playerAds' in parsed)} hidden=${hidden} clicked=${clicks > 0}`;
              clicks = 0;
              return found;
            };
            const results = [];
            run({{{JsonSerializer.Serialize(AdBlockScripts.YouTube)}}}, 'www.youtube.com');
            run({{{JsonSerializer.Serialize(AdBlockScripts.Sites)}}}, 'www.youtube.com');
            results.push('youtube ' + state());
            run({{{JsonSerializer.Serialize(AdBlockScripts.Disable)}}}, 'www.youtube.com');
            results.push('disabled ' + state());
            run({{{JsonSerializer.Serialize(AdBlockScripts.YouTube)}}}, 'notyoutube.com');
            run({{{JsonSerializer.Serialize(AdBlockScripts.Sites)}}}, 'notyoutube.com');
            results.push('other ' + state());
            document.getElementById('result').textContent = results.join('\n');
            </script>
            """;

        // Each line matches one results.push in page order, and only the YouTube phase prunes,
        // hides and clicks.
        Assert.Equal(
            "youtube pruned=true hidden=true clicked=true\n" +
            "disabled pruned=false hidden=false clicked=false\n" +
            "other pruned=false hidden=false clicked=false",
            RenderResult(page));
    }

    private static string RenderResult(string page)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(folder, "page.html");
        File.WriteAllText(file, page);
        var chromium = new ProcessStartInfo("chromium")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // --virtual-time-budget gives the page time to run its script before --dump-dom prints the
        // serialized DOM to standard output. The profile sits inside the temporary folder, so
        // deleting that folder removes it too.
        foreach (var argument in new[]
        {
            "--headless", "--no-sandbox", "--disable-gpu", "--no-first-run",
            "--disable-background-networking", "--disable-component-update", "--disable-sync",
            "--user-data-dir=" + Path.Combine(folder, "profile"), "--virtual-time-budget=2000",
            "--dump-dom", "file://" + file,
        })
        {
            chromium.ArgumentList.Add(argument);
        }

        using var process = Process.Start(chromium)!;
        // Standard error is read asynchronously and dropped, so chromium never blocks on a full
        // error pipe while standard output is read to its end.
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        var dom = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Directory.Delete(folder, recursive: true);

        var result = Regex.Match(dom, "<pre id=\"result\">(.*?)</pre>", RegexOptions.Singleline);
        Assert.True(result.Success, dom);
        return result.Groups[1].Value;
    }
}
