/*
 * Song backend operations: looking up content by name and director or by id, building a package
 * path, requesting new songs and submitting packages, with results returned through callbacks.
 */
using System;

namespace Component_Commerce
{
    public interface ISongApiHelper
    {

		void GetSong(string songName, string musicDirector, bool isLesson, Action<bool, Content> callback);
		void GetSongWithID(string songID, Action<bool, Content> callback);
		string GetSongPackagePath(Content content);
		/// <summary>
		/// Album, movie name, artist and lyricist default to empty strings, and both trailing
		/// callbacks may be left out.
		/// </summary>
		void RequestNewSong(string songName, string musicDirector, bool isLesson, bool displayDialogIfSucess, Action onExcededAllowedWorkAmount = null, Action<bool, string> onSuccess = null, string album = "", string moviename = "", string songArtist = "", string lyricist = "");
		void SubmitSongPackageToBackend(Content songContent, Action<Content> submittedSuccess = null, Action submittedFailure = null);
    }
}
