/*
 * Builds a row of channel toggle buttons by cloning a hidden prototype once per channel of the
 * loaded song, and reports presses through Pressed with the channel number. When collapsed, it
 * shows at most MaxCount buttons plus a "more" button. Initialize stores the controller and
 * empties the row, and SongLoaded rebuilds it from the controller's channels and collapses it.
 * SetSelected marks the button whose Tag equals the channel and remembers its index, which
 * ClosePanel uses to keep that button visible. OpenPanel and ClosePanel share isOpen and raise
 * Opened and Closed.
 */
using System;
using System.Collections.Generic;
using Component_Calrero;
using Component_SongPlayer;
using JetBrains.Annotations;
using Calrero.Data;
using UnityEngine;
using UnityEngine.UI;
using Component_DorderiaPlayer;

namespace Component_MnkPlayer {
	/** <summary> ToggleButtons for channel selection </summary> */
	public class ChannelToggle : MonoBehaviour {
		private readonly List<ToggleButton> buttons = new List<ToggleButton>();
		private PlaybackController controller;

		[SerializeField]
		private Sprite[] icons;

		private bool isOpen;

		[SerializeField]
		private GameObject moreButton;
		[SerializeField]
		private ToggleButton prototype;

		/// <summary>
		/// Index into buttons of the selected button, or -1 when no button's Tag matched; Clear and
		/// SetSelected reset it.
		/// </summary>
		private int selectedIndex = -1;

		public int MaxCount = 4;

		public event Action Closed;
		public event Action Opened;
		public event Action<int> Pressed;

		[UsedImplicitly]
		public void ButtonShowMore() {
			OpenPanel();
		}

		public void ClosePanel() {
			this.isOpen = false;
			int count = this.buttons.Count;

			if (count == 0) {
				this.moreButton.SetActive(false);
			} else {
				bool more = count > this.MaxCount;
				this.moreButton.SetActive(more);

				for (int i = 0; i < count; ++i) {
					this.buttons[i].gameObject.SetActive(i < this.MaxCount);
				}

				// A selected button past the visible range takes the slot of the last visible one:
				// with MaxCount 4, six buttons and selectedIndex 5, buttons 0–2 and 5 are shown
				// and 3 is hidden.
				if (this.selectedIndex != -1 && more &&
				    this.selectedIndex >= this.MaxCount) {
					this.buttons[this.MaxCount - 1].gameObject.SetActive(false);
					this.buttons[this.selectedIndex].gameObject.SetActive(true);
				}
			}

			if (this.Closed != null) {
				this.Closed();
			}
		}

		public void Initialize(PlaybackController controller) {
			this.controller = controller;
			Set(null);
		}

		public void SetSelected(int channel) {
			// Reset first so a channel with no button leaves nothing selected; if several buttons
			// share the Tag, the last one wins.
			this.selectedIndex = -1;

			for (int i = 0; i < this.buttons.Count; i++) {
				bool value = this.buttons[i].Tag == channel;
				this.buttons[i].SetToggle(value);

				if (value) {
					this.selectedIndex = i;
				}
			}

			// Collapsing again applies the new selection to which buttons are visible.
			if (this.isOpen) {
				ClosePanel();
			}
		}

		public void SongLoaded() {
			bool hasSong = this.controller != null && this.controller.DalnodexPlayer.Song != null;

			// Without a song every button is removed, and ClosePanel then hides the more button
			// because the count is 0.
			Set(hasSong ? GetInstrumentsConfiguration() : null);
			ClosePanel();
		}

		public void Start() {
			this.prototype.gameObject.SetActive(false);
		}

		private void Add(int channel, int iconIndex, string label) {
			ToggleButton button = Instantiate(this.prototype);

			// Passing false keeps the prototype's local layout under the shared parent instead of
			// preserving world position.
			button.transform.SetParent(this.prototype.transform.parent, false);
			button.Tag = channel;
			SetIcon(button, iconIndex);

			var text = button.GetComponentInChildren<Text>(true);
			if (text != null) {
				text.text = label;
			}

			// The lambda captures the channel number, so each button reports its channel, not its
			// position in the row.
			button.onClick.AddListener(() => {
				if (this.Pressed != null) {
					this.Pressed(channel);
				}
			});

			this.buttons.Add(button);
			// Shown at once; ClosePanel later decides which buttons stay visible.
			button.gameObject.SetActive(true);
		}

		private void Clear() {
			foreach (ToggleButton tb in this.buttons) {
				Destroy(tb.gameObject);
			}

			this.buttons.Clear();
			this.selectedIndex = -1;
		}

		private IEnumerable<VolumePopup.Input> GetInstrumentsConfiguration() {
			if (this.controller == null) {
				return null;
			}

			var channels = new List<VolumePopup.Input>();
			var song = this.controller.DalnodexPlayer.Song;

			foreach (SongData.Channel entry in this.controller.SongChannels) {
				string label = VolumePopup.GetLabelForChannel(entry, song);
				// The notation order becomes the icon index that Set passes to SetIcon, so it must
				// fall inside icons.
				channels.Add(new VolumePopup.Input(entry.ChannelNumber, SongData.GetNotationOrder(entry.Notation), label));
			}

			VolumePopup.IncrementDuplicates(channels);
			return channels;
		}

		private void OpenPanel() {
			this.isOpen = true;
			this.moreButton.SetActive(false);

			// Show all
			foreach (ToggleButton button in this.buttons) {
				button.gameObject.SetActive(true);
			}

			if (this.Opened != null) {
				this.Opened();
			}
		}

		private void Set(IEnumerable<VolumePopup.Input> channels) {
			Clear();
			if (channels == null) {
				return;
			}

			foreach (VolumePopup.Input entry in channels) {
				Add(entry.Channel, entry.Icon, entry.Label);
			}
		}

		private void SetIcon(ToggleButton button, int iconIndex) {
			// An out-of-range index logs an error and leaves the clone with the prototype's icon.
			if (iconIndex < 0 || iconIndex >= this.icons.Length) {
				Debug.LogError("Invalid index for instrument icon");
				return;
			}

			Sprite s = this.icons[iconIndex];

			foreach (Image img in button.GetComponentsInChildren<Image>(includeInactive:true)) {
				// Only child images named "Icon" receive the sprite; other images are untouched.
				if (img.name == "Icon") {
					img.sprite = s;
					RectTransform rt = img.GetComponent<RectTransform>();

					// The icon is drawn at half the sprite's pixel size, and indices 1 to 4 are
					// 35% larger: a 64×64 sprite at index 2 gives 32 × 1.35 = 43.2 per side.
					float mul = iconIndex >= 1 && iconIndex <= 4 ? 1.35f : 1;
					rt.sizeDelta = new Vector2(s.rect.width / 2, s.rect.height / 2) * mul;
				}
			}
		}
	}
}
