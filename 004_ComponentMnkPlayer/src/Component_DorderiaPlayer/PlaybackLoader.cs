/*
 * Turns a song package into a playable song, its song data and a notation object, and builds
 * loaders for instrument bundles on disk. Extract parses inside Dispatcher.Run and hands the
 * results to the caller in the completion action. Any failure in that parsing yields three nulls.
 * A MusicXML failure drops only the scores and tabs.
 */
using System;
using System.IO;
using System.Linq;
using Component_Calrero;
using Component_SongPlayer;
using Component_Gakufu;
using Component_MusicView.Viewer;
using Component_MusicXml;
using Calrero.Data;
using JetBrains.Annotations;
using UnityEngine;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer
{
    public static class PlaybackLoader
    {
        public static void Extract(SongPackage songPackage, Action<Song, SongData, Component_MusicView.Notation.MusicNotationSong> callback)
        {
            // A null package is answered at once with three nulls, which LoadSong treats as
            // failure.
            if(songPackage == null)
            {
                callback(null, null, null);
                return;
            }

            Song song = null;
            SongData songData = null;
            Component_MusicView.Notation.MusicNotationSong notation = null;

            Dispatcher.Run(() =>
            {
                try
                {
                    song = Song.FromData(songPackage.MidiBytes, null);
                    notation = new Component_MusicView.Notation.MusicNotationSong(song);

                    // Chords and lyrics are refreshed and applied only when their text has lines.
                    if(songPackage.Chords.LineCount > 0)
                    {
                        songPackage.Chords.Refresh();
                        notation.SetChords(songPackage.Chords.Chords);
                    }

                    if(songPackage.Lyrics.LineCount > 0)
                    {
                        songPackage.Lyrics.Refresh();
                        notation.SetCsvLyrics(songPackage.Lyrics.Lyrics);
                    }

                    foreach(SongData.Channel c in songPackage.SongData.Channels)
                    {
                        notation.SetTabTranspose(c.ChannelNumber, c.TabTranspose);
                    }

                    songData = songPackage.SongData;

                    //MusicXML
                    try
                    {
                        // Scores and tabs start empty. The catch of this inner block clears them
                        // again, so bad MusicXML drops only scores and tabs and keeps the song,
                        // chords and lyrics.
                        notation.ClearScores();
                        notation.ClearTabs();

                        if(!String.IsNullOrEmpty(songPackage.MusicXmlText))
                        {
                            var score = Score.FromText(songPackage.MusicXmlText);

                            foreach(SongData.MusicXmlAssignment assignment in songData.MusicXml)
                            {
                                if(assignment.ScoreCount == 0)
                                {
                                    continue;
                                }

                                // Each stored part number is lowered by one before ScoreData is
                                // built; for example, [1, 3] becomes [0, 2].
                                int[] channels = assignment.Score.ToArray();

                                for(int i = 0; i < channels.Length; i++)
                                {
                                    channels[i]--;
                                }

                                var data = new ScoreData(score, channels);
                                notation.AddScores(assignment.ChannelNumber, data);

                                //Drum part also acts as Tab
                                if(assignment.ChannelNumber == 10)
                                {
                                    // The tab loop below skips channel 10, so this score-derived
                                    // data is the only tab that channel gets.
                                    notation.AddTabs(assignment.ChannelNumber, data);
                                }
                            }

                            foreach(SongData.MusicXmlAssignment assignment in songData.MusicXml)
                            {
                                if(assignment.TabCount == 0 || assignment.ChannelNumber == 10 /* Don't override Drum assignment */)
                                {
                                    continue;
                                }

                                int[] channels = assignment.Tab.ToArray();

                                for(int i = 0; i < channels.Length; i++)
                                {
                                    channels[i]--;
                                }

                                var data = new ScoreData(score, channels);
                                notation.AddTabs(assignment.ChannelNumber, data);
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        Debug.LogError("Error loading MusicXML: " + e);

                        notation.ClearScores();
                        notation.ClearTabs();
                    }
                }
                catch(Exception e)
                {
                    // Clearing all three makes the completion callback report failure instead of
                    // passing a half-built result.
                    Debug.LogError(e.ToString());

                    song = null;
                    songData = null;
                    notation = null;
                }
            }, () => callback(song, songData, notation));
        }

        public static LocalAssetBundleLoader Local(bool fromStreamingAssets)
        {
            // Builds the base folder, streaming assets or persistent data, followed by Instruments
            // and the platform name, for example persistentDataPath/Instruments/Windows.
            string path = Path.Combine(Path.Combine(fromStreamingAssets ? Application.streamingAssetsPath : Application.persistentDataPath, "Instruments"), GetPlatformName());
            // Each call creates a new GameObject carrying a PlaybackLoaderManager, which is handed
            // to the loader.
            return new LocalAssetBundleLoader(new GameObject("LocalAssetBundleLoader").AddComponent<PlaybackLoaderManager>(), path);
        }

        /// <summary>
        /// Returns the fixed name Windows, so that folder is used on every platform.
        /// </summary>
        private static string GetPlatformName()
        {
            //Override
            return "Windows";
        }

        /// <summary>
        /// Empty component that serves only as the MonoBehaviour passed to LocalAssetBundleLoader.
        /// </summary>
        [UsedImplicitly]
        private class PlaybackLoaderManager : MonoBehaviour
        {
        }
    }
}
