/*
 * One channel row in the volume popup, with mute and solo toggles, a volume slider and a peak
 * meter. Slider positions map linearly onto a -20 dB to 0 dB range and are converted to and from
 * linear amplitude through Helpers. OnEnable pulls the current volume, mute and solo state from
 * the controller. While it does so, ignoreSliderChange keeps that programmatic change from being
 * written back. The peak meter eases toward the latest target on every other frame.
 */
using Component_SongPlayer;
using UnityEngine;
using UnityEngine.UI;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer
{
  public class VolumeSlider : MonoBehaviour
  {
    public int Channel;
    public Sprite[] Icons;
    public Image IconTarget;
    public Text Label;
    public ToggleButton muteButton;
    public Image PeakImage;
    public VolumePopup popup;
    public Slider slider;
    public ToggleButton soloButton;

    private const float BottomDb = -20;
    private const float TopDb = 0;

    private PlaybackController controller;

    /// <summary>
    /// Flips on each Update so the meter eases only on alternate frames.
    /// </summary>
    private bool frameHalver;
    /// <summary>
    /// Set while OnEnable writes the slider, so the change handlers ignore that write.
    /// </summary>
    private bool ignoreSliderChange;
    private bool isMuted;
    private bool isSolo;
    private float targetPeak;

    public void Initialize(PlaybackController controller) { this.controller = controller; }

    public void OnMuteButtonPressed()
    {
      if (controller != null)
      {
        // Toggles the state in the controller, then reads it back instead of assuming the toggle
        // took effect.
        controller.SetMute(Channel, !controller.GetMute(Channel));
        SetMute(controller.GetMute(Channel));
        Sounds.Tap();

        PlaybackEvents.Trigger(PlaybackEvents.Events.Mute, new PlaybackEvents.Pair<int, bool>
        {
            A = Channel,
            B = isMuted
        });
      }
    }

    public void OnSoloButtonPressed()
    {
      if (controller != null)
      {
        controller.SetSolo(Channel, !controller.GetSolo(Channel));
        SetSolo(controller.GetSolo(Channel));
        Sounds.Tap();

        PlaybackEvents.Trigger(PlaybackEvents.Events.Solo, new PlaybackEvents.Pair<int, bool>
        {
            A = Channel,
            B = isSolo
        });
      }
    }

    public void OnVolumeSliderEndEdit(float value)
    {
      if (ignoreSliderChange) { return; }

      PlaybackEvents.Trigger(PlaybackEvents.Events.Volume, new PlaybackEvents.Pair<int, float>
      {
          A = Channel,
          B = value
      });
    }

    public void OnVolumeSliderValueChanged(float value)
    {
      if (ignoreSliderChange) { return; }

      if (controller != null)
      {
        // For example, a slider at 0.5 gives -10 dB, which is an amplitude of about 0.316.
        var linear = Helpers.FromSliderToAmplitude(BottomDb, TopDb, value);
        controller.SetVolume(Channel, linear);
      }

      // Moving the slider while muted unmutes the channel through the same path as pressing the
      // mute button.
      if (isMuted) { OnMuteButtonPressed(); }
    }

    public void SetIcon(int iconIndex)
    {
      // An out-of-range index is logged and leaves the current icon unchanged.
      if (iconIndex < 0 || iconIndex >= Icons.Length)
      {
        Debug.LogError("Invalid index for instrument icon");
        return;
      }

      var iconSprite = Icons[iconIndex];
      // Icons 1 to 4 are drawn 1.35 times larger.
      var scale = iconIndex >= 1 && iconIndex <= 4 ? 1.35f : 1;
      SetIcon(IconTarget, iconSprite, scale);
    }

    public void SetLabel(string text) { Label.text = text; }

    public void SetMute(bool value)
    {
      isMuted = value;
      // The mute button shows the inverse: it is toggled on while the channel is not muted.
      muteButton.SetToggle(!value);
      // Every slider in the popup recolours itself, not only this one.
      popup.UpdateSliderVisibility();
    }

    /// <summary>
    /// The peak is scaled by the slider position; for example, a peak of 0.8 with the slider at 0.5
    /// gives 0.4.
    /// </summary>
    public void SetPeak(float value) { targetPeak = Mathf.Clamp01(value * slider.value); }

    public void SetSolo(bool value)
    {
      isSolo = value;
      soloButton.SetToggle(value);
      popup.UpdateSliderVisibility();
    }

    public void UpdateSliderVisibility()
    {
      if (controller != null)
      {
        var audible = controller.GetAudible(Channel);
        var color = slider.colors;
        // Inaudible channels use the slider's disabled colour.
        slider.image.color = audible ? color.normalColor : color.disabledColor;
      }
    }

    private void OnEnable()
    {
      if (controller != null)
      {
        ignoreSliderChange = true;
        var volume = controller.GetVolume(Channel);
        var result = Helpers.FromAmplitudeToSlider(BottomDb, TopDb, volume);
        slider.value = result;
        ignoreSliderChange = false;

        SetMute(controller.GetMute(Channel));
        SetSolo(controller.GetSolo(Channel));
      }

      // The meter always restarts empty when the row is shown.
      PeakImage.fillAmount = 0;
    }

    private void SetIcon(Image target, Sprite iconSprite, float scale)
    {
      target.sprite = iconSprite;
      // The sprite is shown at half its pixel size times the scale; for example, 64x64 at 1.35
      // gives 43.2x43.2.
      target.GetComponent<RectTransform>().sizeDelta = new Vector2(iconSprite.rect.width / 2, iconSprite.rect.height / 2) *
          scale;
    }

    private void Update()
    {
      frameHalver = !frameHalver;
      // Moves a fraction of deltaTime*10 toward the target, about 0.17 per eased frame at 60 fps.
      if (frameHalver) { PeakImage.fillAmount = Mathf.Lerp(PeakImage.fillAmount, targetPeak, Time.deltaTime * 10); }
    }

    private static class Helpers
    {
      public static float FromAmplitudeToSlider(float bottomDb, float topDb, float amplitude)
      {
        // The clamp fixes values that are too tiny to register, and one that's too low
        return (Mathf.Clamp(ToDb(amplitude), bottomDb, topDb) - bottomDb) / (topDb - bottomDb);
      }

      public static float FromSliderToAmplitude(float bottomDb, float topDb, float slider)
      {
        var target = bottomDb + (slider * (topDb - bottomDb));

        // As the slider reaches the bottom we would get something like FromDb(-20.4f), $"+ {FromDb(-20.2f)}" etc.,
        // instead of just "infinity"
        if (Mathf.Approximately(target, bottomDb)) { target = float.NegativeInfinity; }

        return FromDb(target);
      }

      /// <summary>
      /// FromDb of negative infinity is 0, so the bottom of the slider is fully silent.
      /// </summary>
      private static float FromDb(float value) { return Mathf.Pow(10, value / 20); }

      private static float ToDb(float value) { return 20 * Mathf.Log10(value); }
    }
  }
}
