/*
 * One row of the channel list: it shows a MIDI channel's instrument, notation, tab transpose and
 * label, and raises an event carrying the channel number whenever the user edits one of them. Set
 * fills every control while ignoreChanges is raised, so values written by code are not sent back
 * out as edits; each Apply method checks that flag first. The chosen notation controls the rest of
 * the row: with no notation, the transpose field is hidden and reset to 0, and the label field is
 * cleared and disabled.
 */
using System;
using System.Linq;
using Component_MnkEditor;
using UnityEngine;
using UnityEngine.UI;

namespace Component_DorderiaEditor
{
	public class ChannelListItem : MonoBehaviour
	{
		/// <summary>
		/// Channel number shown by this row; Set assigns it, and it is the first argument of every
		/// event this row raises.
		/// </summary>
		private int channel;

		[SerializeField]
		private Text channelLabel;

		[SerializeField]
		private InputField channelLabelInputField;

		/// <summary>
		/// While true, the Apply methods return at once. Set and the two Refresh helpers raise it
		/// so that text and options they write are not treated as user edits.
		/// </summary>
		private bool ignoreChanges;

		[SerializeField]
		private NotationToggle notationToggle;

		[SerializeField]
		private Dropdown programDropdown;

		[SerializeField]
		private InputField tabTransposeInputField;

		/// <summary>
		/// Raised with the channel and the label text, or with null when the field is empty.
		/// </summary>
		public event Action<int, string> ChangeLabel;

		public event Action<int, string> ChangeNotation;

		public event Action<int, bool> ChangeOctave;

		public event Action<int, Component_SongPlayer.BankProgramIndex> ChangeProgram;

		public event Action<int, int> ChangeTabTranspose;

		public void ButtonApply()
		{
			ApplyProgramChange();
		}

		/// <summary>
		/// Unlike the other handlers, this one skips the ignoreChanges check and raises
		/// ChangeOctave straight away.
		/// </summary>
		public void ButtonOctave(bool up)
		{
			if (ChangeOctave != null)
			{
				ChangeOctave(channel, up);
			}
		}

		public void DropdownNotationChanged(int value)
		{
			ApplyNotationChange();
		}

		public void DropdownProgramChanged(int value)
		{
			ApplyProgramChange();
		}

		public void OnChannelLabelChanged(string value)
		{
			ApplyChannelLabel();
		}

		public void OnInputTabTransposeChanged(string value)
		{
			ApplyTabTranspose();
		}

		public void Set(
			int channel,
			Component_SongPlayer.BankProgramIndex bankProgramIndex,
			string notation,
			int tabTranspose,
			string label
			)
		{
			this.channel = channel;

			channelLabel.text = channel.ToString();

			// Raised before the dropdown and the fields are rewritten, because changing them can
			// call back into this row's handlers.
			ignoreChanges = true;

			programDropdown.ClearOptions();

			// In General MIDI, channel 10 is percussion, so it gets the drum list; every other
			// channel gets the melodic list. ApplyProgramChange uses the same split to pick the
			// index array.
			bool isMelodic = channel != 10;

			if (isMelodic)
			{
				programDropdown.AddOptions(InstrumentInfo.MelodicNames.ToList());
			}
			else
			{
				programDropdown.AddOptions(InstrumentInfo.DrumNames.ToList());
			}

			string instrumentName = InstrumentInfo.GetName(bankProgramIndex);

			// A program with no listed name returns null, and then no selection is attempted.
			if (instrumentName != null)
			{
				DropdownHelper.TrySelect(programDropdown, instrumentName, 0);
			}

			// 0 is the null entry, meaning "no notation". The loop replaces it with the matching
			// index, for example "Bass" gives 3; an unknown string keeps 0.
			notationToggle.Value = 0;

			bool melodicParts;

			if (!string.IsNullOrEmpty(notation))
			{
				for (int i = 0; i < NotationValues.Length; i++)
				{
					if (notation == NotationValues[i])
					{
						notationToggle.Value = i;
						break;
					}
				}
			}

			melodicParts = isMelodic;

			// On the drum channel the toggle is locked and not subscribed, so notation can only
			// change on melodic channels.
			notationToggle.Interactable = melodicParts;

			if (melodicParts)
			{
				notationToggle.NotationChanged += DropdownNotationChanged;
			}

			tabTransposeInputField.text = tabTranspose.ToString();

			// Drum channels pass null, so their transpose field is hidden and reset to "0"
			// whatever notation was stored.
			RefreshTabTranspose(melodicParts ? notation : null);

			channelLabelInputField.text = label;

			RefreshLabelAvailability(notation);

			ignoreChanges = false;
		}

		private void ApplyChannelLabel()
		{
			if (ignoreChanges)
			{
				return;
			}

			if (ChangeLabel != null)
			{
				if (!string.IsNullOrEmpty(channelLabelInputField.text))
				{
					ChangeLabel(channel, channelLabelInputField.text);
				}
				else
				{
					ChangeLabel(channel, null);
				}
			}
        }
        
        /// <summary>
        /// Indexed by notationToggle.Value. Entry 0 is null, which stands for no notation and
        /// disables the label and transpose controls.
        /// </summary>
        private static readonly string[] NotationValues = {
            null,
			"Voice",
			"Guitar",
			"Bass",
			"Keys",
			"VoiceS",
			"VoiceA",
			"VoiceT",
			"VoiceB"
		};

		private void ApplyNotationChange()
		{
			if (ignoreChanges)
			{
				return;
			}

			if (ChangeNotation != null)
			{
				int value = notationToggle.Value;

				// -1, meaning no selection, is treated as entry 0, the null notation.
				if (value == -1)
				{
					value = 0;
				}

				var selectedNotation = NotationValues[value];

				ChangeNotation(channel, selectedNotation);

				// The refresh runs after the event, so the dependent controls follow the newly
				// chosen notation.
				RefreshTabTranspose(selectedNotation);

				RefreshLabelAvailability(selectedNotation);
			}
		}

		private void ApplyProgramChange()
		{
			if (ignoreChanges)
			{
				return;
			}

			if (ChangeProgram != null)
			{
				// The dropdown index is also the array index, because Set filled the options from
				// the names array that runs parallel to these index arrays.
				int value = programDropdown.value;

				if (value == -1)
				{
					value = 0;
				}

				Component_SongPlayer.BankProgramIndex bankProgramIndex = channel != 10
					? InstrumentInfo.MelodicIndices[value]
					: InstrumentInfo.DrumIndices[value];

				ChangeProgram(channel, bankProgramIndex);
			}
		}

		private void ApplyTabTranspose()
		{
			if (ignoreChanges)
			{
				return;
			}

			if (ChangeTabTranspose != null)
			{
				int value = 0;

				// Text that is not a number, such as "-" while typing, is ignored without raising
				// anything.
				if (!int.TryParse(tabTransposeInputField.text, out value))
				{
					return;
				}

				// Values outside -24..24 are clamped in the field only. For example, 30 becomes
				// "24" and the field is refocused, but this call returns without raising the
				// event.
				if (value < -24)
				{
					tabTransposeInputField.text = (-24).ToString();
					tabTransposeInputField.ActivateInputField();
					return;
				}

				if (value > 24)
				{
					tabTransposeInputField.text = 24.ToString();
					tabTransposeInputField.ActivateInputField();
					return;
				}

				ChangeTabTranspose(channel, value);
			}
		}

		private void RefreshLabelAvailability(string currentNotation)
		{
			// The caller's flag is saved and restored, so calling this from Set (flag already
			// true) does not clear it early. Text changed here is not treated as a user edit.
			bool old = ignoreChanges;

			ignoreChanges = true;

			if (string.IsNullOrEmpty(currentNotation))
			{
				channelLabelInputField.text = string.Empty;
				channelLabelInputField.interactable = false;
			}
			else
			{
				channelLabelInputField.interactable = true;
			}

			ignoreChanges = old;
		}

		private void RefreshTabTranspose(string currentNotation)
		{
			bool old = ignoreChanges;

			ignoreChanges = true;

			if (string.IsNullOrEmpty(currentNotation))
			{
				// Resetting to "0" means that when the field is shown again it starts without an
				// offset.
				tabTransposeInputField.text = "0";
				tabTransposeInputField.gameObject.SetActive(false);
			}
			else
			{
				tabTransposeInputField.gameObject.SetActive(true);
			}

			ignoreChanges = old;
		}
	}
}
