using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Component_Commerce
{
    /// <summary>
    /// Song requests shared by the content editor, the new-content panel and the classes editor,
    /// on top of WebApi and the session.
    /// </summary>
    public class SongApiHelper : ISongApiHelper
    {
        /// <summary>Finds the producer's content of that name and music director (and kind) among all of its contents.</summary>
        public void GetSong(string songName, string musicDirector, bool isLesson, Action<bool, Content> callback)
        {
            WebApi.ContentsGet((success, contents) =>
            {
                var content = contents?.FirstOrDefault(c => c.IsLesson == isLesson
                    && string.Equals(c.Name, songName, StringComparison.OrdinalIgnoreCase)
                    && ContentHasDirector(c, musicDirector));
                callback?.Invoke(content != null, content);
            });
        }

        public void GetSongWithID(string songID, Action<bool, Content> callback)
        {
            if (string.IsNullOrEmpty(songID))
            {
                callback?.Invoke(false, null);
                return;
            }

            WebApi.ContentGet(songID, callback);
        }

        /// <summary>Where the content's package is kept on this machine: persistentDataPath/Contents/&lt;id&gt;.mnk.</summary>
        public string GetSongPackagePath(Content content)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Contents")).FullName;
            return Path.Combine(folder, content.Id + ".mnk");
        }

        /// <summary>
        /// Creates a new song (or lesson) on the server. onSuccess gets the new id, or false and null
        /// when the server refused (a song already registered is told as such, other refusals as a network
        /// problem); a refusal for too much work in progress goes to onExcededAllowedWorkAmount instead.
        /// </summary>
        public void RequestNewSong(string songName, string musicDirector, bool isLesson, bool displayDialogIfSucess,
            Action onExcededAllowedWorkAmount = null, Action<bool, string> onSuccess = null, string album = "",
            string moviename = "", string songArtist = "", string lyricist = "")
        {
            var parameters = new string[]
            {
                "songName", songName,
                "musicDirector", musicDirector,
                "flg_lesson", isLesson ? "1" : "0",
                "album", album,
                "movieName", moviename,
                "songArtist", songArtist,
                "lyricist", lyricist
            };

            WebApi.ContentAdd(parameters, (id, result) =>
            {
                if (result == WebResults.ContentsAdd.Success)
                {
                    if (displayDialogIfSucess)
                    {
                        Commerce.Instance.MessageBox.Show("\"" + songName + "\" created", "",
                            "You can find it with your contents in progress.", "",
                            "", "OK", true, false, null, null);
                    }

                    onSuccess?.Invoke(true, id);
                }
                else if (result == WebResults.ContentsAdd.ExceedAllowedWorkAmount && onExcededAllowedWorkAmount != null)
                {
                    onExcededAllowedWorkAmount.Invoke();
                }
                else
                {
                    if (displayDialogIfSucess && result == WebResults.ContentsAdd.SongAlreadyRegistrered)
                    {
                        Commerce.Instance.MessageBox.Show("\"" + songName + "\" already registered", "",
                            "A song of that name and music director is already registered.", "",
                            "", "OK", true, false, null, null);
                    }
                    else if (displayDialogIfSucess)
                    {
                        Commerce.Instance.ShowPopupNetworkProblem();
                    }

                    onSuccess?.Invoke(false, null);
                }
            });
        }

        /// <summary>
        /// Uploads the locally saved package of the content, then submits it (approved at once for
        /// lessons and trusted producers, else sent to review). submittedSuccess gets the content as
        /// the server then has it.
        /// </summary>
        public void SubmitSongPackageToBackend(Content songContent, Action<Content> submittedSuccess = null, Action submittedFailure = null)
        {
            var path = GetSongPackagePath(songContent);
            if (!File.Exists(path))
            {
                Debug.LogWarning("No package to submit at " + path);
                submittedFailure?.Invoke();
                return;
            }

            var session = Commerce.Instance.Session;
            session.TryUploadContent(songContent, File.ReadAllBytes(path), uploaded =>
            {
                if (!uploaded)
                {
                    submittedFailure?.Invoke();
                    return;
                }

                session.TrySubmitContent(songContent, submitted =>
                {
                    if (!submitted)
                    {
                        submittedFailure?.Invoke();
                        return;
                    }

                    GetSongWithID(songContent.Id.ToString(), (found, content) =>
                        submittedSuccess?.Invoke(found ? content : songContent));
                });
            });
        }

        private static bool ContentHasDirector(Content content, string musicDirector)
        {
            if (string.IsNullOrEmpty(musicDirector))
            {
                return true;
            }

            var fields = content.ContentTableData;
            object director;
            return fields.TryGetValue("musicDirector", out director)
                ? string.Equals(director as string, musicDirector, StringComparison.OrdinalIgnoreCase)
                : string.Equals(content.artist, musicDirector, StringComparison.OrdinalIgnoreCase);
        }
    }
}
