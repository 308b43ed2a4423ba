/*
 * Holds JavaScript snippets as C# raw string constants that hide and skip ads on a few video
 * hosts. The YouTube snippet wraps JSON.parse and Response.prototype.json so that parsed player
 * data loses its ad fields, and it also prunes ytInitialPlayerResponse every 250 ms. Sites adds a
 * hiding stylesheet and runs a skip routine from a MutationObserver and a timer. Each snippet
 * registers a global teardown hook that Disable calls. YouTube returns early if its hook already
 * exists, and Sites disables any earlier copy before installing itself, so running either one
 * again does not stack handlers.
 */
namespace BroBrowser.Windows.Security;

/// <summary>
/// Host-scoped YouTube, VK Video and RuTube ad-blocking helpers.
/// </summary>
internal static class AdBlockScripts
{
    /// <summary>
    /// Top-frame YouTube helper that prunes ad fields from parsed player
    /// responses. It can be removed again through its restore hook.
    /// </summary>
    public const string YouTube = """
    (() => {
      'use strict';
      if (window.top !== window) return;
      if (globalThis.__broBrowserRestoreYouTubeJson) return;

      const isYouTube = () => {
        const host = location.hostname.toLowerCase().replace(/\.$/, '');
        return host === 'youtube.com' || host.endsWith('.youtube.com');
      };

      const adKeys = ['adPlacements', 'playerAds', 'adSlots', 'legacyImportant'];
      const prune = (value) => {
        if (!isYouTube()) return value;
        if (!value || typeof value !== 'object') return value;
        const targets = [value];
        if (value.playerResponse && typeof value.playerResponse === 'object') {
          targets.push(value.playerResponse);
        }
        for (const target of targets) {
          for (const key of adKeys) {
            try {
              if (Object.prototype.hasOwnProperty.call(target, key)) {
                globalThis.__broBrowserPrunedAdFields =
                  (globalThis.__broBrowserPrunedAdFields || 0) + 1;
              }
              delete target[key];
            } catch (_) {}
          }
        }
        return value;
      };

      const originalParse = JSON.parse;
      const wrappedParse = function(...args) {
        return prune(originalParse.apply(this, args));
      };
      JSON.parse = wrappedParse;

      const originalResponseJson = globalThis.Response?.prototype?.json;
      let wrappedResponseJson = null;
      if (originalResponseJson) {
        wrappedResponseJson = async function(...args) {
          return prune(await originalResponseJson.apply(this, args));
        };
        Response.prototype.json = wrappedResponseJson;
      }

      const interval = setInterval(() => {
        try { prune(globalThis.ytInitialPlayerResponse); } catch (_) {}
      }, 250);

      globalThis.__broBrowserRestoreYouTubeJson = () => {
        clearInterval(interval);
        if (JSON.parse === wrappedParse) JSON.parse = originalParse;
        if (wrappedResponseJson && Response.prototype.json === wrappedResponseJson) {
          Response.prototype.json = originalResponseJson;
        }
        delete globalThis.__broBrowserRestoreYouTubeJson;
      };
    })();
    """;

    /// <summary>
    /// Picks the site from the host with a dot-suffix match: m.youtube.com matches youtube.com, but
    /// notyoutube.com does not. On YouTube, while the player has the ad-showing class, it clicks
    /// skip buttons. For an ad video with a finite duration of at most 300 seconds, it saves that
    /// element's earlier rate once, then sets the rate to 16 and seeks to 0.05 seconds before the
    /// end. When the class clears, it restores the saved rate. On other sites it clicks only the
    /// first button near a player whose text is in the skip set. The timer runs every 100 ms on
    /// YouTube and every 400 ms elsewhere.
    /// </summary>
    public const string Sites = """
    (() => {
      'use strict';
      const host = location.hostname.toLowerCase().replace(/\.$/, '');
      const belongsTo = domain => host === domain || host.endsWith('.' + domain);
      const site = belongsTo('youtube.com') ? 'youtube'
        : (belongsTo('vk.com') || belongsTo('vk.ru') || belongsTo('vkvideo.ru')) ? 'vk'
        : belongsTo('rutube.ru') ? 'rutube' : null;
      if (!site) return;

      globalThis.__broBrowserAdBlock?.disable?.();

      const selectors = {
        youtube: [
          '#masthead-ad', '#player-ads', '.ytp-ad-image-overlay',
          '.ytp-ad-message-container', '.ytp-ad-overlay-container',
          '.ytp-ad-player-overlay', 'ytd-action-companion-ad-renderer',
          'ytd-ad-slot-renderer', 'ytd-banner-promo-renderer',
          'ytd-display-ad-renderer', 'ytd-in-feed-ad-layout-renderer',
          'ytd-promoted-sparkles-web-renderer', 'ytd-promoted-video-renderer',
          'ytd-video-masthead-ad-v3-renderer',
          "ytd-engagement-panel-section-list-renderer[target-id='engagement-panel-ads']",
          '.html5-video-player.ad-showing video'
        ],
        vk: [
          '.Post--advertisement', '.ads_ad', '.ads_ads_news_wrap',
          '.feed_advertising', "[class*='AdsNews']", "[class*='PromoPost']",
          '[data-ad-view]', "[data-testid='feed-ad']",
          '.video_ad', "[data-testid='video-ad']", "[data-testid='video-ad-overlay']"
        ],
        rutube: [
          '.video-page-ad', '.adfox-banner-background', '.rutube-ad', '.rtb-ad',
          "[data-testid='advertisement']", "[data-testid='ad-overlay']",
          "[data-testid='player-ad-overlay']"
        ]
      };

      const style = document.createElement('style');
      style.id = 'brobrowser-adblock-style';
      style.textContent = selectors[site].join(',\n') + ' { display:none!important; }';
      (document.documentElement || document).appendChild(style);

      const normalizedText = node => (node.textContent || node.getAttribute?.('aria-label') || '')
        .trim().toLowerCase().replace(/\s+/g, ' ');
      const skipText = new Set([
        'skip', 'skip ad', 'continue',
        '\u043f\u0440\u043e\u043f\u0443\u0441\u0442\u0438\u0442\u044c',
        '\u043f\u0440\u043e\u043f\u0443\u0441\u0442\u0438\u0442\u044c \u0440\u0435\u043a\u043b\u0430\u043c\u0443',
        '\u0437\u0430\u043a\u0440\u044b\u0442\u044c \u0440\u0435\u043a\u043b\u0430\u043c\u0443',
        '\u043f\u0440\u043e\u0434\u043e\u043b\u0436\u0438\u0442\u044c'
      ]);

      let youtubeAdVideo = null;
      let youtubePreviousRate = 1;

      const restoreYouTubeVideo = () => {
        if (!youtubeAdVideo) return;
        try { youtubeAdVideo.playbackRate = youtubePreviousRate; } catch (_) {}
        youtubeAdVideo = null;
        youtubePreviousRate = 1;
      };

      const processAds = () => {
        if (site === 'youtube') {
          const player = document.querySelector('.html5-video-player');
          if (!player?.classList.contains('ad-showing')) {
            restoreYouTubeVideo();
            return;
          }
          const direct = player.querySelector([
            '.ytp-ad-skip-button-modern', '.ytp-ad-skip-button',
            '.ytp-skip-ad-button', '.ytp-ad-skip-button-slot button'
          ].join(','));
          if (direct instanceof HTMLElement) direct.click();
          for (const node of player.querySelectorAll('button,[role=button]')) {
            if (skipText.has(normalizedText(node))) { node.click(); break; }
          }

          const video = player.querySelector('video');
          const hasAdMarker = Boolean(player.querySelector([
            '.ytp-ad-text', '.ytp-ad-preview-container',
            '.ytp-ad-simple-ad-badge', '.ytp-ad-player-overlay'
          ].join(',')));
          if (hasAdMarker && video instanceof HTMLVideoElement &&
              Number.isFinite(video.duration) && video.duration > 0 && video.duration <= 300) {
            if (youtubeAdVideo !== video) {
              restoreYouTubeVideo();
              youtubeAdVideo = video;
              youtubePreviousRate = video.playbackRate || 1;
            }
            try { video.playbackRate = 16; } catch (_) {}
            try {
              if (Number.isFinite(video.duration) && video.duration > 0) {
                video.currentTime = Math.max(video.currentTime, video.duration - 0.05);
              }
            } catch (_) {}
            try { if (video.paused) video.play(); } catch (_) {}
          }
          return;
        }

        const roots = document.querySelectorAll(
          "video, [class*='player'], [class*='Player'], [data-testid*='player']");
        for (const root of roots) {
          const scope = root.parentElement || root;
          for (const node of scope.querySelectorAll('button,[role=button]')) {
            if (skipText.has(normalizedText(node))) { node.click(); return; }
          }
        }
      };

      const observer = new MutationObserver(processAds);
      const observerOptions = { childList:true, subtree:true };
      if (site === 'youtube') {
        observerOptions.attributes = true;
        observerOptions.attributeFilter = ['class'];
      }
      observer.observe(document.documentElement, observerOptions);
      const interval = setInterval(processAds, site === 'youtube' ? 100 : 400);
      processAds();

      globalThis.__broBrowserAdBlock = {
        disable() {
          observer.disconnect(); clearInterval(interval);
          restoreYouTubeVideo();
          document.getElementById('brobrowser-adblock-style')?.remove();
          delete globalThis.__broBrowserAdBlock;
        }
      };
    })();
    """;

    /// <summary>
    /// Calls both teardown hooks if they exist, then removes the style element by id even when no
    /// hook is present. Every step uses optional chaining, so running it on a page where neither
    /// snippet ran throws nothing.
    /// </summary>
    public const string Disable = """
    (() => {
      globalThis.__broBrowserRestoreYouTubeJson?.();
      globalThis.__broBrowserAdBlock?.disable?.();
      document.getElementById('brobrowser-adblock-style')?.remove();
    })();
    """;
}
