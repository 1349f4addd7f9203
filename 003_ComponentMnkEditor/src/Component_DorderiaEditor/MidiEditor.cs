/*
 * Editor panel for a song package's MIDI settings: tempo, time signature, key signature, readme,
 * display flags, and per-channel changes forwarded from the channel list. Show stores the package,
 * and OnMidiChanged parses its MIDI bytes into a cached MidiTweaker and fills the controls while
 * ignoreChanges is raised. Edits that alter the MIDI go through ApplyTweak, which changes the
 * cached tweaker, saves it, and writes the new bytes back to the package. Notation, label, tab
 * transpose, readme and the two toggles change only the package's data, not the MIDI bytes. Both
 * Show and OnMidiChanged drop the cached tweaker, so the next use re-parses the current bytes.
 */
using System;
using System.IO;
using Component_MnkEditor;
using UnityEngine;
using UnityEngine.UI;
using Component_SongPlayer;
using Calrero.Data;

namespace Component_DorderiaEditor
{
	public class MidiEditor : MonoBehaviour
	{
		private const string Copyright = "Copyright Example Studio, Inc 2017 All Rights Reserved";

		[SerializeField]
		private ChannelList channelProgramList;

		[SerializeField]
		private Toggle hideKeyNameToggle;

		/// <summary>
		/// True while OnMidiChanged fills the controls; the Apply handlers return early so that
		/// loading values does not write them back.
		/// </summary>
		private bool ignoreChanges;

		[SerializeField]
		private Dropdown keySignatureDropdown;

		/// <summary>
		/// Parsed view of songPackage.MidiBytes. Null means it must be re-read by
		/// InitializeMidiTweakerIfNeeded before use.
		/// </summary>
		private MidiTweaker midiTweaker;

		[SerializeField]
		private MusicXmlAssignmentList musicXmlAssignmentList;

		[SerializeField]
		private Toggle preferScoreToggle;

		[SerializeField]
		private InputField readmeInputField;

		private SongPackage songPackage;

		private SongPackageEditor songPackageEditor;

		[SerializeField]
		private InputField tempoInputField;

		[SerializeField]
		private Dropdown timeSignatureDenominatorDropdown;

		[SerializeField]
		private Dropdown timeSignatureNumeratorDropdown;


        #region Unity Events

        public void OnButtonApplyKeySignature()
        {
            ApplyKeySignature();
        }

        public void OnButtonApplyTempo()
        {
            ApplyTempo();
        }

        public void OnButtonApplyTimeSignature()
        {
            ApplyTimeSignature();
        }

        public void OnDropDownKeySignatureChanged(int value)
        {
            ApplyKeySignature();
        }

        public void OnDropdownTimeSignatureChanged(int value)
        {
            ApplyTimeSignature();
        }

        public void OnInputFieldReadmeChanged(string value)
        {
            ApplyReadme();
        }

        public void OnInputFieldTempoChanged(string value)
        {
            ApplyTempo();
        }

        public void OnMidiChanged(bool isImportMidi)
        {
            midiTweaker = null;

            // With no MIDI, both lists are emptied and the other controls keep whatever they last
            // showed.
            if (songPackage == null || songPackage.MidiBytes == null)
            {
                channelProgramList.Set(null, null);
                musicXmlAssignmentList.Set(songPackageEditor, null);
                return;
            }

            // Raised before any control is assigned, because setting text, toggles and dropdowns
            // can call the handlers above.
            ignoreChanges = true;

            InitializeMidiTweakerIfNeeded();

            Song song = midiTweaker.Song;

            // channels

            channelProgramList.Set(song, songPackage.SongData);

            musicXmlAssignmentList.Set(songPackageEditor, song);

            // tempo

            tempoInputField.text = midiTweaker.GetTempo().ToString();

            // readme

            readmeInputField.text = songPackage.ReadmeText;

            // time signature

            int timeSignatureNumerator;
            int timeSignatureDenominator;

            midiTweaker.GetTimeSignature(out timeSignatureNumerator, out timeSignatureDenominator);

            // Matching is done on option text, so these dropdowns need options written as plain
            // numbers; ApplyTimeSignature parses that same text back.
            DropdownHelper.TrySelect(timeSignatureNumeratorDropdown, timeSignatureNumerator.ToString(), 0);
            DropdownHelper.TrySelect(timeSignatureDenominatorDropdown, timeSignatureDenominator.ToString(), 0);

            // key signature

            InitializeKeySignatureOptions();

            int sharpsFlats;
            int majorMinor;

            midiTweaker.GetKeySignature(out sharpsFlats, out majorMinor);

            string keyName = KeySignature.GetName(sharpsFlats, majorMinor);

            DropdownHelper.TrySelect(keySignatureDropdown, keyName, 0);

            // prefer score

            preferScoreToggle.isOn = songPackage.SongData.PreferScore;

            // hide key signature

            hideKeyNameToggle.isOn = songPackage.SongData.HideKeyName;

            // if first time importing...

            if (isImportMidi)
            {
                var channelsWithNotes = midiTweaker.Song.GetChannelsWithNotes();

                // keep only channels that have notes

                songPackage.SongData.ClearExcept(channelsWithNotes);

                ApplyTweak(tweaker =>
                {
                    tweaker.SetCopyright(Copyright);
                });
            }

            ignoreChanges = false;
        }

        public void OnToggleHideKeyNameChanged(bool value)
        {
            ApplyHideKeyName();
        }

        public void OnTogglePreferScoreChanged(bool value)
        {
            ApplyPreferScore();
        }

        /// <summary>
        /// Only stores references and drops the cached tweaker; the controls are filled later by
        /// OnMidiChanged.
        /// </summary>
        public void Show(SongPackageEditor editor)
        {
            songPackageEditor = editor;
            songPackage = editor.SongPackage;
            midiTweaker = null;
        }

        #endregion // Unity Events


		private void ApplyHideKeyName()
		{
			if (ignoreChanges)
			{
				return;
			}

			// This setting lives in SongData only, so it does not need MIDI bytes.
			if (songPackage == null)
			{
				return;
			}

			songPackage.SongData.HideKeyName = hideKeyNameToggle.isOn;

			Debug.Log("Changed hide key name to " + hideKeyNameToggle.isOn);
		}

		private void ApplyKeySignature()
		{
			if (ignoreChanges)
			{
				return;
			}

			if (songPackage == null || songPackage.MidiBytes == null)
			{
				return;
			}

			int index = keySignatureDropdown.value;

			// The same index is used for two parallel tables that give the sharps/flats count and
			// the major/minor value for the selected name.
			int sharpsFlats = KeySignature.SharpsFlats[index];
			int majorMinor = KeySignature.MajorMinor[index];

			ApplyTweak(tweaker =>
			{
				tweaker.SetKeySignature(sharpsFlats, majorMinor);
			});

			Debug.Log("Changed key signature to: " + sharpsFlats + "/" + majorMinor);
		}

		private void ApplyPreferScore()
		{
			if (ignoreChanges)
			{
				return;
			}

			if (songPackage == null)
			{
				return;
			}

			songPackage.SongData.PreferScore = preferScoreToggle.isOn;

			Debug.Log("Changed prefer score to " + preferScoreToggle.isOn);
		}

		private void ApplyReadme()
		{
			if (ignoreChanges)
			{
				return;
			}

			if (songPackage == null)
			{
				return;
			}

			string value = readmeInputField.text;

			// An empty readme is stored as null rather than as an empty string.
			if (string.IsNullOrEmpty(value))
			{
				value = null;
			}

			songPackage.ReadmeText = value;
		}

		private void ApplyTempo()
		{
			if (ignoreChanges)
			{
				return;
			}

			if (songPackage == null || songPackage.MidiBytes == null)
			{
				return;
			}

			int tempo = 0;

			if (!int.TryParse(tempoInputField.text, out tempo))
			{
				return;
			}

			// Tempo is kept within 30..300. For example, typing "20" sets the field to "30",
			// refocuses it and returns without changing the MIDI.
			if (tempo < 30)
			{
				tempoInputField.text = "30";
				tempoInputField.ActivateInputField();
				return;
			}

			if (tempo > 300)
			{
				tempoInputField.text = "300";
				tempoInputField.ActivateInputField();
				return;
			}

			ApplyTweak(tweaker =>
			{
				tweaker.SetTempo(tempo);
			});

			Debug.Log("Changed tempo to: " + tempo);
		}


		private void ApplyTimeSignature()
		{
			if (ignoreChanges)
			{
				return;
			}


			if (songPackage == null || songPackage.MidiBytes == null)
			{
				return;
			}

			// Reads the text of each selected option and parses it as a number, for example "3"
			// and "4" for 3/4.
			int numerator = int.Parse(timeSignatureNumeratorDropdown.options[timeSignatureNumeratorDropdown.value].text);
			int denominator = int.Parse(timeSignatureDenominatorDropdown.options[timeSignatureDenominatorDropdown.value].text);

			ApplyTweak(tweaker =>
			{
				tweaker.SetTimeSignature(numerator, denominator);
			});

			Debug.Log("Changed time signature to: " + numerator + "/" + denominator);
		}

        /// <summary>
        /// Loads the tweaker if needed, applies the change to it in memory, then saves. The package
        /// bytes are replaced only when Save returns data, so a failed save keeps the previous
        /// MIDI. The tweaker stays cached, so later edits build on the same object.
        /// </summary>
        private void ApplyTweak(Action<MidiTweaker> tweaker)
		{
			InitializeMidiTweakerIfNeeded();

			if (midiTweaker == null)
			{
				Debug.LogError("Failed to load midi tweaker");
				return;
			}

			tweaker(midiTweaker);

			byte[] bytes = midiTweaker.Save();

			if (bytes != null)
			{
				songPackage.MidiBytes = bytes;
			}
			else
			{
				Debug.LogError("Failed to tweak midi data");
			}
        }

        #region SuperEditor Events
        /// <summary>
        /// Empty notation removes every entry for the channel. Otherwise the existing entry is
        /// updated, or a new one is added with transpose 0 and no label. The list is sorted
        /// afterwards in both cases.
        /// </summary>
        private void ChangeChannelNotation(int channel, string notation)
        {
            if (songPackage == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(notation))
            {
                songPackage.SongData.ChannelsRemoveAll(c => c.ChannelNumber == channel);
            }
            else
            {
                var existing = songPackage.SongData.ChannelsFind(c => c.ChannelNumber == channel);

                if (existing != null)
                {
                    existing.SetNotation(songPackage.SongData, notation);
                }
                else
                {
                    var songPackageChannel = new SongData.Channel(channel, notation, 0, null);
                    songPackage.SongData.ChannelsAdd(songPackageChannel);
                }
            }

            songPackage.SongData.Sort();
        }

        /// <summary>
        /// Asks for confirmation first; only the YES callback changes the MIDI, moving the channel
        /// by 12 semitones (one octave) up or down.
        /// </summary>
        private void ChangeChannelOctave(int channel, bool up)
        {
            if (songPackageEditor == null || songPackage == null || songPackage.MidiBytes == null)
            {
                return;
            }

            songPackageEditor.MessageBox.Show(
                "Change Octave",
                null,
                StringTable.ChangeOctaveMessage(channel, up),
                null,
                "YES",
                "NO",
                true,
                false,
                () =>
                {
                    ApplyTweak(tweaker =>
                    {
                        tweaker.TransposeChannel(channel, up ? 12 : -12);
                    });
                    Debug.Log("Changed octave: " + channel + "/" + up);
                },
                null
                );
        }

        private void ChangeChannelProgram(int channel, BankProgramIndex program)
        {
            if (songPackage == null || songPackage.MidiBytes == null)
            {
                return;
            }

            ApplyTweak(tweaker =>
            {
                // Only the program number is written to the channel; the bank part of the index is
                // not passed.
                tweaker.ChangeProgram(channel, program.Program);
            });

            Debug.Log("Changed channel program to : " + channel + "/" + program);
        }

        /// <summary>
        /// Only existing channel entries are changed. A channel with no entry, for example after
        /// its notation was cleared, keeps no label.
        /// </summary>
        private void ChangeLabel(int channel, string value)
        {
            if (songPackage == null)
            {
                return;
            }

            foreach (var c in songPackage.SongData.Channels)
            {
                if (c.ChannelNumber == channel)
                {
                    c.SetLabel(songPackage.SongData, value);
                }
            }
        }

        private void ChangeTabTranspose(int channel, int value)
        {
            if (songPackage == null)
            {
                return;
            }

            foreach (var c in songPackage.SongData.Channels)
            {
                if (c.ChannelNumber == channel)
                {
                    c.SetTabTranspose(songPackage.SongData, value);
                }
            }
        }
        #endregion SuperEditor Events


        private void InitializeKeySignatureOptions()
		{
			keySignatureDropdown.options.Clear();

			foreach (string keySignature in KeySignature.Names)
			{
				keySignatureDropdown.options.Add(new Dropdown.OptionData(keySignature));
			}

			keySignatureDropdown.value = 0;
		}

		/// <summary>
		/// Does nothing when there are no bytes, which leaves midiTweaker null; ApplyTweak reports
		/// that as a load failure.
		/// </summary>
		private void InitializeMidiTweakerIfNeeded()
		{
			if (songPackage == null || songPackage.MidiBytes == null)
			{
				return;
			}

			if (midiTweaker == null)
			{
				using (var bytes = new MemoryStream(songPackage.MidiBytes))
				{
					midiTweaker = new MidiTweaker(bytes);
				}
			}
		}

		/// <summary>
		/// Connects the channel list's events to this editor's handlers, once, when the component
		/// starts.
		/// </summary>
		private void Start()
		{
			channelProgramList.ChangeProgram += ChangeChannelProgram;
            channelProgramList.ChangeNotation += ChangeChannelNotation;
			channelProgramList.ChangeOctave += ChangeChannelOctave;
			channelProgramList.ChangeTabTranspose += ChangeTabTranspose;
			channelProgramList.ChangeLabel += ChangeLabel;
		}
	}
}
