/*
 * Builds one volume slider per audible song channel and keeps it in sync. GetVolumeConfiguration
 * first takes the controller's SongChannels with their labels. It then adds channels that contain
 * notes but are not yet listed, drops channels whose first volume is 0, and numbers duplicate
 * labels. Set destroys the old sliders and clones the inactive prototype for each entry. Every
 * LateUpdate feeds peak levels once the controller is initialized. Show and Hide drive an
 * Animator, and hiding only completes in OnAnimationClosed, which deactivates the popup and
 * reports the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Component_SongPlayer;
using JetBrains.Annotations;
using Calrero.Data;
using UnityEngine;
using UnityEngine.UI;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer
{
  public class VolumePopup : MonoBehaviour
  {
    /// <summary>
    /// Channel and Icon are fixed at construction. Label stays writable so IncrementDuplicates can
    /// rename entries in place.
    /// </summary>
    public class Input
    {
      public readonly int Channel;
      public readonly int Icon;
      public string Label;

      public Input(int channel, int icon, string label)
      {
        Channel = channel;
        Icon = icon;
        Label = label;
      }
    }

    private readonly List<VolumeSlider> sliders = new List<VolumeSlider>();

    private PlaybackController controller;

    private bool isHiding;

    [SerializeField]
    private VolumeSlider prototype;

    [SerializeField]
    private ScrollRect scrollRect;

    /// <summary>
    /// A non-blank explicit label is returned trimmed and is not sanitized. Otherwise the label
    /// comes from the notation (for example "VoiceB" gives "Bass") or, for other notations, from
    /// the category of the channel's first program. A null song falls back to "Voice".
    /// </summary>
    public static string GetLabelForChannel(SongData.Channel channel, Song song)
    {
      string result;
      if (channel.Label != null)
      {
        var trimmed = channel.Label.Trim();
        if (!string.IsNullOrEmpty(trimmed)) { return trimmed; }
      }

      switch (channel.Notation)
      {
        case "Voice": result = "Voice"; break;
        case "VoiceS": result = "Soprano"; break;
        case "VoiceA": result = "Alto"; break;
        case "VoiceT": result = "Tenor"; break;
        case "VoiceB": result = "Bass"; break;

        default:
        {
          if (song == null) { result = "Voice"; }
          else
          {
            var program = song.GetFirstProgramInChannel(channel.ChannelNumber);
            var name = program.GetCategoryName();
            result = name;
          }

          break;
        }
      }

      result = SanitizeLabel(result);
      return result;
    }

    /// <summary>
    /// The first occurrence keeps its label, and later ones get a running number appended. For
    /// example, three "Guitar" entries become "Guitar", "Guitar 2" and "Guitar 3".
    /// </summary>
    public static void IncrementDuplicates(IEnumerable<Input> configuration)
    {
      var counts = new Dictionary<string, int>();
      foreach (var c in configuration)
      {
        var label = c.Label;
        if (!counts.TryGetValue(label, out var count))
        {
          // Label not seen before
          counts[label] = 1;
        }
        else
        {
          count += 1;
          counts[label] = count;
          c.Label = $"{c.Label} {count}";
        }
      }
    }

    /// <summary>
    /// The popup always claims the escape and starts closing.
    /// </summary>
    public bool Escape()
    {
      Hide();
      return true;
    }

    public void Hide()
    {
      // The guard stops repeated close sounds and crossfades while the close animation is already
      // running.
      if (!isHiding)
      {
        isHiding = true;
        Sounds.WindowClose();
        GetComponent<Animator>().CrossFade("Close", 0.1f);
      }
    }

    public void Initialize(PlaybackController controller)
    {
      this.controller = controller;
      // The prototype stays hidden and serves only as a template. Set(null) starts with no
      // sliders.
      prototype.gameObject.SetActive(false);
      Set(null);
    }

    [UsedImplicitly]
    public void OnAnimationClosed()
    {
      if (isHiding)
      {
        gameObject.SetActive(false);
        isHiding = false;
        PlaybackEvents.Trigger(PlaybackEvents.Events.VolumePopup, false);
      }
    }

    [UsedImplicitly]
    public void OnAnimationOpened() { }

    /// <summary>
    /// Each slider is asked for the peak of its own channel number.
    /// </summary>
    public void SetPeaks(Func<int, float> peakFunction)
    {
      for (var i = 0; i < sliders.Count; i++) { sliders[i].SetPeak(peakFunction(sliders[i].Channel)); }
    }

    public void Show()
    {
      isHiding = false;
      Sounds.WindowOpen();
      gameObject.SetActive(true);
      GetComponent<Animator>().Play("Open");

      // Fix the layout properly
      var sizeFitter = GetComponentInChildren<CustomContentSizeFitter>(true);
      // Caps the content at 80% of the popup's width; for example, a popup 1000 wide allows 800.
      sizeFitter.maxSize = GetComponent<RectTransform>().rect.width * 0.8f;
      sizeFitter.ForceDirty();
      // The scroll is reset to the start after a short delay; see ScrollToStart.
      StartCoroutine(ScrollToStart());
      PlaybackEvents.Trigger(PlaybackEvents.Events.VolumePopup, true);
    }

    public void SongLoaded()
    {
      // The sliders are rebuilt from scratch for the new song, or simply removed when there is no
      // song.
      if (controller == null || controller.DalnodexPlayer.Song == null) { Clear(); }
      else { Set(GetVolumeConfiguration()); }
    }

    public void UpdateMute(int channel, bool enabled)
    {
      // Every slider on the given channel is updated, not just the first.
      for (var i = 0; i < sliders.Count; i++)
      {
        if (sliders[i].Channel != channel) { continue; }
        sliders[i].SetMute(enabled);
      }
    }

    public void UpdateSliderVisibility()
    {
      foreach (var slider in sliders) { slider.UpdateSliderVisibility(); }
    }

    private static int GetIcon(bool isDrum, string categoryName)
    {
      // Drums and the Percussive category share one icon, Guitar and Bass each get their own, and
      // every other category uses the fallback.
      if (isDrum || categoryName == "Percussive") { return 8; }
      if (categoryName == "Guitar") { return 5; }
      if (categoryName == "Bass") { return 6; }
      return 7;
    }

    private static string SanitizeLabel(string label)
    {
      // Replaces some category names with shorter labels. Any other name passes through unchanged.
      return label switch
      {
          "Synth Pad" => "Pads",
          "Synth Lead" => "Lead",
          "Synth Effects" => "Synth",
          "Sound Effects" => "SFX",
          "Ensemble" => "Strings",
          "Chromatic Percussion" => "Percussive",
          _ => label,
      };
    }

    private void Add(int channel, string label, int iconIndex, bool isMetronome)
    {
      // Metronome entries never get a slider. Set always passes false.
      if (isMetronome) { return; }

      // The clone inherits the prototype's inactive state. The controller and Channel are assigned
      // before SetActive(true) because VolumeSlider.OnEnable reads the volume, mute and solo state
      // for that channel.
      var instance = Instantiate(prototype);
      instance.Initialize(controller);
      // With worldPositionStays set to false, the clone sits beside the prototype and takes its
      // layout from the parent.
      instance.transform.SetParent(prototype.transform.parent, false);
      instance.Channel = channel;
      instance.SetIcon(iconIndex);
      instance.SetLabel(label);
      sliders.Add(instance);
      instance.gameObject.SetActive(true);
    }

    private void Clear()
    {
      foreach (var slider in sliders) { Destroy(slider.gameObject); }
      sliders.Clear();
    }

    private IEnumerable<Input> GetVolumeConfiguration()
    {
      if (controller == null || controller.DalnodexPlayer.Song == null) { return null; }

      var channels = new List<Input>();
      var song = controller.DalnodexPlayer.Song;

      // Channels the controller lists get their icon from the notation order.
      foreach (var channelData in controller.SongChannels)
      {
        var label = GetLabelForChannel(channelData, song);
        channels.Add(new Input(channelData.ChannelNumber, SongData.GetNotationOrder(channelData.Notation), label));
      }

      // The second pass adds channels that have notes but were not in SongChannels, labelling them
      // by the category of their first program.
      var deltaChannels = song.GetChannelsWithNotes();
      foreach (var channelNumber in deltaChannels)
      {
        var exists = channels.FirstOrDefault(c => c.Channel == channelNumber);
        if (exists != null) { continue; }

        // Skip Metronome channel
        if (channelNumber == 17) { continue; }

        var program = song.GetFirstProgramInChannel(channelNumber);
        var name = program.GetCategoryName();
        channels.Add(new Input(channelNumber, GetIcon(program.IsDrum, name), SanitizeLabel(name)));
      }

      // Entries from both passes whose first volume is 0 are dropped before duplicates are
      // numbered.
      channels.RemoveAll(c => song.GetFirstVolumeInChannel(c.Channel) == 0);

      IncrementDuplicates(channels);
      return channels;
    }

    [UsedImplicitly]
    private void LateUpdate()
    {
      if (controller == null || !controller.Initialized) { return; }

      // Update peaks, when .Initialized is true
      SetPeaks(controller.DalnodexPlayer.GetPeak);
    }

    private IEnumerator ScrollToStart()
    {
      // Waits 0.1 s and then for the end of a frame, so the reset to the left edge happens after
      // the popup has opened.
      yield return new WaitForSeconds(0.1f);
      yield return new WaitForEndOfFrame();
      scrollRect.horizontalNormalizedPosition = 0;
    }

    private void Set(IEnumerable<Input> channels)
    {
      // Existing sliders are always destroyed, even when the new configuration is null.
      Clear();
      if (channels == null) { return; }

      foreach (var data in channels) { Add(data.Channel, data.Label, data.Icon, false); }
    }
  }
}
