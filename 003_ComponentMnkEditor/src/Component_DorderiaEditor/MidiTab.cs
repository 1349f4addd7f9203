/*
 * Tab page for a song package's MIDI file: upload or re-upload, export, delete, template download,
 * and dumping every MIDI event to a text file. Show blocks input, hides both panels, waits
 * briefly, then hands the package to the MidiEditor and refreshes. Every change to the MIDI bytes
 * ends in OnSongPackageOrMidiChanged, which switches between the empty and non-empty panels,
 * updates navigation, reloads the editor and scrolls to the top. SongPackage and SongPackageEditor
 * are inherited members read by all of these.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using Component_MnkEditor;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Component_DorderiaEditor
{
	public class MidiTab : TabPage
	{
		[SerializeField]
		private GameObject empty;

		[SerializeField]
		private MidiEditor midiEditor;

		[SerializeField]
		private GameObject nonEmpty;

		[SerializeField]
		private ScrollRect scroller;

		/// <summary>
		/// Writes the current MIDI bytes unchanged to the chosen path; an empty path, such as from
		/// a cancelled dialog, writes nothing.
		/// </summary>
		[UsedImplicitly]
		public void ButtonDownloadMidi()
		{
			string defaultName = SongPackageEditor.FileNameWithoutExtension;

			DorderiaEditorFileDialog.SaveSingleFile(
				"Export Midi",
				"Where would you like to save the song's midi file?",
				null,
				defaultName + ".mid",
				new string[] { "mid" },
				"Download",
				path =>
				{
					if (!string.IsNullOrEmpty(path))
					{
						File.WriteAllBytes(path, SongPackage.MidiBytes);
					}
				}
				);
        }

		[UsedImplicitly]
		public void ButtonDownloadTemplate()
		{
			DorderiaEditorFileDialog.SaveSingleFile(
				"Get Template",
				"Where would you like to save the midi template file?",
				null,
				"template.mid",
				new string[] { "mid" },
				"Download",
				path =>
				{
					if (!string.IsNullOrEmpty(path))
					{
						CopySongTemplateTo(path);
					}
				}
				);
		}

		/// <summary>
		/// Builds a text dump: for each track, a "TRACK: n" header, one line per event, then a
		/// blank line. The dump is then offered for saving.
		/// </summary>
		[UsedImplicitly]
		public void ButtonInspectMidi()
		{
			if (SongPackage == null || SongPackage.MidiBytes == null)
			{
				return;
			}

			try
			{
				using (var bytes = new MemoryStream(SongPackage.MidiBytes))
				{
					var midiFile = new Component_SongPlayer.NAudio.MidiFile(bytes, false);

					var builder = new StringBuilder();

					int trackNumber = 0;

					foreach (var list in midiFile.Events)
					{
						builder.AppendLine("TRACK: " + trackNumber);

						foreach (var ev in list)
						{
							builder.AppendLine(ev.ToString());
						}

						builder.AppendLine(string.Empty);

						trackNumber++;
					}

					LogMidiEvents(builder.ToString());
				}
			}
			catch
			{
               
			}
		}

		/// <summary>
		/// After confirmation, clears both the MIDI bytes and the channel data, then refreshes with
		/// isImportMidi false so the editor empties its lists.
		/// </summary>
		[UsedImplicitly]
		public void ButtonRemoveMidi()
		{
			SongPackageEditor.MessageBox.Show(
				"Delete Midi",
				null,
				"Are you sure you want to delete the current midi?",
				null,
				"YES",
				"NO",
				true,
				false,
				() =>
				{
					SongPackage.MidiBytes = null;
					SongPackage.SongData.Clear();

					OnSongPackageOrMidiChanged(false);
				},
				null
				);
		}

		[UsedImplicitly]
		public void ButtonReuploadMidi()
		{
			ButtonUploadMidi();
		}

		public void ButtonUploadMidi()
		{
			DorderiaEditorFileDialog.OpenSingleFile(
				"Import Midi",
				null,
				new string[] { "mid" },
				"Import",
				path =>
				{
					if (!string.IsNullOrEmpty(path))
					{
						SongPackage.MidiBytes = File.ReadAllBytes(path);

						OnSongPackageOrMidiChanged(true);

                        SongPackageEditor.ShowPage("midi");
                    }
				}
				);

		}

		public override void Show()
		{
			base.Show();
			StartCoroutine(ShowCoroutine());
		}

		/// <summary>
		/// Copies template.mid from the streaming assets folder, overwriting any file at the
		/// target; if the template is missing, it only logs an error.
		/// </summary>
		private static void CopySongTemplateTo(string path)
		{
			string templatePath = Path.Combine(Application.streamingAssetsPath, "template.mid");

			if (File.Exists(templatePath))
			{
				Debug.Log("Copied template from " + templatePath + " to " + path);
				File.Copy(templatePath, path, true);
			}
			else
			{
                Debug.LogError("Template midi file could not be found on the streaming assets folder");
			}
		}

		/// <summary>
		/// Saves the dump to a chosen .txt file and opens it with the system's default program
		/// through the shell.
		/// </summary>
		private static void LogMidiEvents(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

            DorderiaEditorFileDialog.SaveSingleFile(
                "Export Midi Events Log",
                "Where would you like to save the midi events log file?",
                null,
				"midi-events.txt",
				new[] {"txt"},
				"Export",
                (path) =>
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }

                    File.WriteAllText(path, text);
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                });
		}

		/// <summary>
		/// Any exception is logged here and not rethrown, so ShowCoroutine still reaches the line
		/// that turns the blocker off.
		/// </summary>
		private void OnSongPackageOrMidiChanged(bool isImportMidi)
		{
			try
			{
				bool midiNonEmpty = SongPackage.MidiBytes != null;

				SongPackageEditor.ShowMidiOnlyNavigation(midiNonEmpty);

				empty.SetActive(!midiNonEmpty);
				nonEmpty.SetActive(midiNonEmpty);

				midiEditor.OnMidiChanged(isImportMidi);

				scroller.verticalNormalizedPosition = 1f;
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
		}

		/// <summary>
		/// Keeps the blocker active and both panels hidden for 0.15 seconds, then loads the editor.
		/// The blocker is turned off only after the refresh.
		/// </summary>
		private IEnumerator ShowCoroutine()
		{
			SongPackageEditor.Blocker.SetActive(true);

			empty.SetActive(false);
			nonEmpty.SetActive(false);

			yield return new WaitForSeconds(0.15f);

			midiEditor.Show(SongPackageEditor);

			OnSongPackageOrMidiChanged(false);

            SongPackageEditor.Blocker.SetActive(false);
        }
	}
}
