/*
 * An editor tab that plays back the song package being edited. Initialize creates the player from
 * a prefab, gives it a local instrument loader, and sends its Share output to ShareHelper. It also
 * listens for karaoke mode changes. Show loads the song behind the editor's blocker, and Hide
 * unloads it. While the used-voices label is visible, Update refreshes it every frame from the
 * player.
 */
using Component_DorderiaEditor;
using Component_MnkPlayer;
using Component_SongPlayer;
using Calrero.Data;
using UnityEngine;
using Component_DorderiaPlayer;

namespace Component_MnkEditor
{
	public class PreviewTab : TabPage
	{
		public override void Hide()
		{
			songPackagePlayer.UnloadSong();
			base.Hide();
		}

		public override void Initialize(SongPackageEditor songPackageEditor)
		{
			base.Initialize(songPackageEditor);
			songPackagePlayer =
				Instantiate(songPackagePlayerPrefab, songPackagePlayerContainer, false);
			var loader = PlaybackLoader.Local(true);
			// InstrumentInfo receives the loader's program names before the player is initialized
			// with that loader.
			InstrumentInfo.Initialize(loader.ProgramNames);
			songPackagePlayer.Initialize(false, new InstrumentLoader[] { loader });
			songPackagePlayer.ThemeColor = themeColor;
			songPackagePlayer.SetHeaderHeight(48);
			songPackagePlayer.Share += ShareHelper.SaveRecording;
			songPackagePlayer.Controller.KaraokeModeChanged += OnKaraokeModeChanged;
			initialized = true;
		}

		public override void Show()
		{
			base.Show();
			usedVoicesLabel.gameObject.SetActive(false);
			SongPackageEditor.Blocker.SetActive(true);
			// The callback ignores success, so the blocker is lifted and the label shown whether
			// or not loading worked.
			songPackagePlayer.LoadSong(SongPackage, success =>
			{
				SongPackageEditor.Blocker.SetActive(false);
				usedVoicesLabel.gameObject.SetActive(true);
			});
		}

		private void OnKaraokeModeChanged()
		{
			// The used-voices label is hidden while karaoke mode is on.
			bool showLabel = !songPackagePlayer.Controller.InKaraokeMode;
			usedVoicesLabel.gameObject.SetActive(showLabel);
		}

		private void Update()
		{
			// Update can run before Initialize has created the player, so the flag guards access
			// to it.
			if (initialized && usedVoicesLabel.gameObject.activeSelf)
				usedVoicesLabel.Set(songPackagePlayer.Controller.DalnodexPlayer);
		}

		private bool initialized;
		private SongPackagePlayer songPackagePlayer;
		[SerializeField] private Transform songPackagePlayerContainer;
		[SerializeField] private SongPackagePlayer songPackagePlayerPrefab;
		[SerializeField] private Color themeColor;
		[SerializeField] private UsedVoicesLabel usedVoicesLabel;
	}
}
