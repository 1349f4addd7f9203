/*
 * Coordinates three views (playback, karaoke and page) that share one PlaybackController.
 * Initialize starts the controller first, hands it to each view, and then subscribes to the
 * navigation requests, each of which closes one view and opens another. LoadSong and UnloadSong
 * always return to the playback view. After Initialize, and on each later OnEnable, a resolution
 * update is deferred to the end of the next frame. Escape is offered to the controller and then to
 * each active view.
 */
using System;
using System.Collections;
using Component_SongPlayer;
using JetBrains.Annotations;
using Calrero.Data;
using UnityEngine;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer
{
  public class SongPackagePlayer : MonoBehaviour
  {
    [SerializeField]
    private KaraokeView karaokeView;

    [SerializeField]
    private PageView pageView;

    [SerializeField]
    private PlaybackController playbackController;

    [SerializeField]
    private PlaybackView playbackView;

    private bool initialized;

    /// <summary>
    /// Subscribers are attached straight to karaokeView's event, so karaokeView must be assigned
    /// before anyone subscribes.
    /// </summary>
    public event Action<string> Share
    {
      add { karaokeView.Share += value; }
      remove { karaokeView.Share -= value; }
    }

    public PlaybackController Controller => playbackController;

    /// <summary>
    /// Write-only property that pushes the colour to the music view, the score view and the
    /// graphics under this object.
    /// </summary>
    public Color ThemeColor
    {
      set
      {
        playbackController.MusicView.ChangeColor(value);
        pageView.ScoreView.SecondaryColor = value;
        ThemeGraphic.Apply(gameObject, value);
      }
    }

    public PlaybackView View => playbackView;

    /// <summary>
    /// Order matters: the first handler that returns true consumes the escape, and views that are
    /// inactive in the hierarchy are skipped. Returns false when nothing handled it.
    /// </summary>
    public bool Escape()
    {
      if (Controller.Escape()) { return true; }
      if (karaokeView.gameObject.activeInHierarchy && karaokeView.Escape()) { return true; }
      if (pageView.gameObject.activeInHierarchy && pageView.Escape()) { return true; }
      if (View.gameObject.activeInHierarchy && View.Escape()) { return true; }

      return false;
    }

    public void Initialize(
        bool isTablet,
        params InstrumentLoader[] loaders
    )
    {
      // An explicit null passed for the params array is replaced by an empty array, so the
      // controller always receives an array.
      if (loaders == null) { loaders = new InstrumentLoader[0]; }

      // Karaoke and page start hidden. The playback view keeps whatever active state it already
      // had.
      karaokeView.gameObject.SetActive(false);
      pageView.gameObject.SetActive(false);

      Dispatcher.Create();

      // The controller is initialized before the views because each view's Initialize takes it as
      // an argument.
      playbackController.Initialize(isTablet, loaders);
      playbackView.Initialize(playbackController);
      karaokeView.Initialize(playbackController);
      pageView.Initialize(playbackController);

      playbackController.RequestGotoKaraoke += () =>
      {
        playbackView.Close();
        karaokeView.Open();
      };

      // Unlike the karaoke transition, this closes the playback view with CloseWithoutStop rather
      // than Close.
      playbackController.RequestGotoPage += () =>
      {
        playbackView.CloseWithoutStop();
        pageView.Open();
      };

      karaokeView.RequestGotoPlayback += () =>
      {
        karaokeView.Close();
        playbackView.Open();
      };

      // When returning from the page view, playback re-centres on its marker and resumes
      // auto-scroll.
      pageView.RequestGotoPlayback += () =>
      {
        pageView.Close();
        playbackView.Open();
        playbackView.FocusOnMarker();
        playbackView.ResumeAutoScroll();
      };

      WaitAndUpdateResolution();
      // OnEnable does nothing until this flag is set.
      initialized = true;
    }

    /// <summary>
    /// songPackage may be null. The view receives the package only when the controller reports
    /// success, and null otherwise. The callback is optional.
    /// </summary>
    public void LoadSong([CanBeNull] SongPackage songPackage, Action<bool> callback = null)
    {
      karaokeView.Close();
      pageView.Close();
      playbackView.Open();

      playbackController.LoadSong(
          songPackage,
          success =>
          {
            playbackView.SongLoaded(success ? songPackage : null);
            callback?.Invoke(success);
          }
      );
    }

    public void SetHeaderHeight(float value)
    {
      playbackView.SetHelpHeaderHeight(value);
      karaokeView.HeaderHeight = value;
      pageView.HeaderHeight = value;

      // The true argument includes inactive children, so hidden parts also get the new height.
      var adjustments = GetComponentsInChildren<HeaderAdjustment>(true);
      foreach (var adjustment in adjustments) { adjustment.SetHeight(value); }
    }

    public void SetPageViewHook(Action<bool> onOpenOrClose)
    {
      pageView.OnOpenOrClose = onOpenOrClose;
    }

    public void SetSongInfoPopupTexture(Texture2D texture)
    {
      playbackView.SetSongInfoPopupTexture(texture);
    }

    public void SetWatermarkText(string value)
    {
      pageView.SetWatermarkText(value);
    }

    /// <summary>
    /// The controller unloads only after the views are reset. The playback view is then told that
    /// no song is loaded.
    /// </summary>
    public void UnloadSong()
    {
      playbackView.Open();
      karaokeView.Close();
      pageView.Close();
      playbackController.UnloadSong();
      playbackView.SongLoaded(null);
    }

    [UsedImplicitly]
    private void OnEnable()
    {
      if (!initialized) { return; }
      WaitAndUpdateResolution();
    }

    private void WaitAndUpdateResolution()
    {
      // Unity cannot start a coroutine on an inactive object, so nothing runs while this object is
      // inactive. OnEnable requests the update again later.
      if (gameObject.activeInHierarchy) { StartCoroutine(WaitAndUpdateResolutionCoroutine()); }
    }

    private IEnumerator WaitAndUpdateResolutionCoroutine()
    {
      // Waits one frame and then for the end of the following frame, after rendering, before
      // asking the controller to update resolution.
      yield return null;
      yield return new WaitForEndOfFrame();
      playbackController.UpdateResolution();
    }
  }
}
