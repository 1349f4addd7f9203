/*
 * Owns the song player, the music view and the audio player, and loads, unloads and resets songs
 * across them. Initialize must run first: it creates the instances, wires music-view seeks and
 * loops to the player, and wires player processing back to the view. LoadSong unloads the current
 * song and extracts the package through PlaybackLoader. It can let InstrumentDownloader fetch
 * missing instruments, then loads the song into the player and stores SongData, readme and
 * notation on success. SetLoading brackets the process: true at unload, false when the load
 * finishes or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Component_Calrero;
using Component_SongPlayer;
using Component_MusicView.Viewer;
using JetBrains.Annotations;
using Calrero.Data;
using UnityEngine;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer
{
    public class PlaybackController : MonoBehaviour
    {
        [SerializeField]
        private AudioDataPlayer audioPlayerPrefab;

        [SerializeField]
        private InfoDialog info;

        /// <summary>
        /// Read by the music-view Seek handler, so seeks are ignored while karaoke mode is on. The
        /// public setter also raises KaraokeModeChanged.
        /// </summary>
        private bool inKaraokeMode;

        [SerializeField]
        private DalnodexPlayer dalnodexPlayerPrefab;

        [SerializeField]
        private Transform musicViewContainer;

        [SerializeField]
        private MusicView musicViewPrefab;

        [SerializeField]
        private ProgressDialog progress;

        [SerializeField]
        private QuestionDialog question;

        /// <summary>
        /// Cache behind SongChannels. It is set to null whenever SongData changes, so the list is
        /// rebuilt on the next read.
        /// </summary>
        private List<SongData.Channel> songChannels;

        public event Action KaraokeModeChanged;
        public event Action RequestGotoKaraoke;
        public event Action RequestGotoPage;
        public event Action<bool> SetLoading;

        public AudioDataPlayer AudioPlayer { get; private set; }
        public bool AutoHideInterface { get; set; }
        public bool HideKeyName { get; private set; }
        public InfoDialog Info => info;
        public bool Initialized { get; private set; }

        public bool InKaraokeMode
        {
            get => inKaraokeMode;

            set
            {
                inKaraokeMode = value;
                KaraokeModeChanged?.Invoke();
            }
        }

        public Action<List<BankProgramIndex>, Action> InstrumentDownloader { get; set; }
        /// <summary>
        /// True only when the view is in a score or tab mode and the notation holds that kind of
        /// MusicXML data for the view's current channel.
        /// </summary>
        public bool IsCurrentlyOnMusicXml => MusicView.Notation != null && (MusicViewModeHelper.IsScore(MusicView.CurrentMode) ?
                MusicView.Notation.GetScore(MusicView.Channel) : MusicViewModeHelper.IsTab(MusicView.CurrentMode) ?
                    MusicView.Notation.GetTab(MusicView.Channel) : null) != null;
        public DalnodexPlayer DalnodexPlayer { get; private set; }
        public MusicView MusicView { get; private set; }

        public int NoteNameMode
        {
            get => (int)MusicView.NoteNameMode;
            set => MusicView.NoteNameMode = (ScoreNoteNameMode)value;
        }

        public bool PreferScore { get; private set; }
        public ProgressDialog Progress => progress;
        public QuestionDialog Question => question;
        public string ReadmeText { get; private set; }

        public IList<SongData.Channel> SongChannels
        {
            get
            {
                if(songChannels != null)
                {
                    return songChannels;
                }

                songChannels = new List<SongData.Channel>();

                if(SongData == null)
                {
                    // With no song loaded, the list is made of cloned default channels.
                    songChannels.AddRange(SongData.DefaultChannels.Select(c => c.Clone()));
                }
                else
                {
                    bool noChannel = SongData.Channels == null || SongData.ChannelsCount == 0;
                    bool hasMusicXmlDrums = SongData.HasMusicXmlDrums();

                    if(noChannel)
                    {
                        // A song with no channels but with MusicXML drums starts with an empty
                        // list here; the drums channel is added just below.
                        if(!hasMusicXmlDrums)
                        {
                            songChannels.AddRange(SongData.DefaultChannels.Select(c => c.Clone()));
                        }
                    }
                    else
                    {
                        songChannels.AddRange(SongData.Channels);
                    }

                    // Adds a clone of the drums channel only when no listed channel already has
                    // its number, so that channel is never duplicated.
                    if(hasMusicXmlDrums && songChannels.All(c => c.ChannelNumber != SongData.DrumsChannel.ChannelNumber))
                    {
                        songChannels.Add(SongData.DrumsChannel.Clone());
                    }
                }

                return songChannels;
            }
        }

        public SongData SongData { get; private set; }

        /// <summary>
        /// Offers the escape key to the progress dialog first and then to the question dialog, each
        /// only while it is active. A return of true means one of them used the key.
        /// </summary>
        public bool Escape()
        {
            if(Progress.gameObject.activeInHierarchy && Progress.Escape())
            {
                return true;
            }

            if(Question.gameObject.activeInHierarchy && Question.Escape())
            {
                return true;
            }

            return false;
        }

        public bool GetAudible(int channel)
        {
            return DalnodexPlayer.GetAudible(channel);
        }

        public bool GetMute(int channel)
        {
            return DalnodexPlayer.GetMute(channel);
        }

        public bool GetSolo(int channel)
        {
            return DalnodexPlayer.GetSolo(channel);
        }

        public float GetVolume(int channel)
        {
            return DalnodexPlayer.GetVolume(channel);
        }

        /// <summary>
        /// Must run before any other member, since most of them go through DalnodexPlayer and
        /// MusicView.
        /// </summary>
        public void Initialize(bool isTablet, InstrumentLoader[] loaders)
        {
            AutoHideInterface = true;

            // Both instances must exist before InitializeMusic wires them together. Initialized is
            // set last because Metronome checks it before using either instance.
            DalnodexPlayer = Instantiate(dalnodexPlayerPrefab);
            MusicView = Instantiate(musicViewPrefab, musicViewContainer, false);

            AudioPlayer = Instantiate(audioPlayerPrefab);
            AudioPlayer.Initialize();

            InitializeMusic(isTablet, loaders);

            Initialized = true;
        }

        public void LoadSong(SongPackage songPackage, Action<bool> callback = null)
        {
            UnloadSong();

            PlaybackLoader.Extract(songPackage, (song, data, notation) =>
            {
                if(song == null || data == null || notation == null)
                {
                    SetLoading?.Invoke(false);
                    callback?.Invoke(false);
                    return;
                }

                // These two are stored before the player load is attempted, so they are kept even
                // if that load fails.
                PreferScore = data.PreferScore;
                HideKeyName = data.HideKeyName;

                // Held in a variable so it can run at once or after InstrumentDownloader finishes.
                Action loadSong = () => DalnodexPlayer.LoadSong(song, success =>
                {
                    if(success)
                    {
                        ReadmeText = songPackage.ReadmeText;
                        SongData = data;
                        // Clears the channel cache so SongChannels is rebuilt from the new data.
                        songChannels = null;
                        MusicView.SetNotation(notation);
                    }
                    else
                    {
                        Debug.Log("INFO: Failed to load song and instruments");
                    }

                    SetLoading?.Invoke(false);
                    callback?.Invoke(success);
                });

                // Refreshes the loaders before the missing-instrument check. They are refreshed
                // again after a download so that newly fetched instruments are found.
                DalnodexPlayer.RefreshLoaders();

                List<BankProgramIndex> list = DalnodexPlayer.CheckForMissingInstruments(song);

                // Without a downloader, the song is loaded even if instruments are missing. The
                // player then reports success or failure through the same callback.
                if(list.Count > 0 && InstrumentDownloader != null)
                {
                    InstrumentDownloader(list, () =>
                    {
                        DalnodexPlayer.RefreshLoaders();
                        loadSong();
                    });
                }
                else
                {
                    loadSong();
                }
            });
        }

        public void OnPageButtonPressed()
        {
            RequestGotoPage?.Invoke();
        }

        public void OnRecordButtonPressed()
        {
            // Switches to karaoke only when the user answers yes and something listens to
            // RequestGotoKaraoke.
            Question.Show("Start Recording", "Do you want to record the song using the current audio and notation settings? The use of headphones is recommended!", yes =>
            {
                if(yes && RequestGotoKaraoke != null)
                {
                    RequestGotoKaraoke();
                    PlaybackEvents.Trigger(PlaybackEvents.Events.KaraokeMode, true);
                }
            });
        }

        public void SetMute(int channel, bool value)
        {
            DalnodexPlayer.SetMute(channel, value);
        }

        public void SetSolo(int channel, bool value)
        {
            DalnodexPlayer.SetSolo(channel, value);
        }

        public void SetVolume(int channel, float value)
        {
            DalnodexPlayer.SetVolume(channel, value);
        }

        public void UnloadSong()
        {
            // LoadSong relies on this as its loading start, since it calls UnloadSong before
            // extracting.
            SetLoading?.Invoke(true);

            if(DalnodexPlayer.IsLooping)
            {
                MusicView.StopLooping();
            }

            // The metronome is on only when the stored preference exists and is above zero.
            DalnodexPlayer.Metronome = PlayerPrefs.HasKey("metronome") && PlayerPrefs.GetInt("metronome") > 0;

            if(DalnodexPlayer.IsPlaying)
            {
                DalnodexPlayer.Stop();
            }

            MusicView.SetNotation(null);
            MusicView.Show(1);

            MusicView.SetTranspose(0);
            DalnodexPlayer.LoadSong(null);
            DalnodexPlayer.Transpose = 0;
            DalnodexPlayer.Speed = 1;

            // Resets volume, mute and solo on each of the channel numbers 1 to 16.
            for(int i = 1; i <= 16; i++)
            {
                DalnodexPlayer.SetVolume(i, 1);
                DalnodexPlayer.SetMute(i, false);
                DalnodexPlayer.SetSolo(i, false);
            }

            ReadmeText = null;
            SongData = null;
            songChannels = null;
        }

        [UsedImplicitly]
        public void UpdateResolution()
        {
            MusicView.UpdateResolution();
        }

        private void InitializeMusic(bool isTablet, InstrumentLoader[] loaders)
        {
            DalnodexPlayer.Initialize(loaders);

            // View seeks reach the player except in karaoke mode.
            MusicView.Seek += tick =>
            {
                if(inKaraokeMode)
                {
                    return;
                }

                DalnodexPlayer.Seek(tick);
            };

            MusicView.Loop += (show, start, end) =>
            {
                if(show)
                {
                    DalnodexPlayer.StartLooping(start, end);
                }
                else
                {
                    DalnodexPlayer.StopLooping();
                }
            };

            // The view reads play state, position and beats through these delegates instead of
            // holding the player.
            MusicView.Initialize(isTablet, () => DalnodexPlayer.IsPlaying, () => DalnodexPlayer.CurrentPosition, () => DalnodexPlayer.CurrentBeats);

            // After each processing pass of the player, the view is notified so it can follow
            // playback.
            DalnodexPlayer.Processed += () =>
            {
                MusicView.OnAudioProcessed();
            };
        }
    }
}
