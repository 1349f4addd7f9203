using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Component_Commerce;
using UnityEngine;
using Xunit;
using static Tests.StudioServerFixture;

namespace Tests
{
  /// <summary>001's WebApi and SessionController, and 011's WebAPI, against the studio server stand-in.</summary>
  [Collection("Engine")]
  public class WebApiTests
  {
    private const string Password = "secret1";

    /// <summary>A producer the studio approved, logged in (its Personal-Token is then sent).</summary>
    private static StudioServer.Account LogIn(bool trusted = false, bool teacher = false)
    {
      var account = Store.AddAccount(UniqueEmail(), Password, "Asha Rao", approved: true, teacher: teacher, trusted: trusted);
      Assert.Equal(WebResults.UserAuthenticate.Success, Call<WebResults.UserAuthenticate>(cb => WebApi.UserAuthenticate(account.Email, Password, cb)));
      return account;
    }

    private static Content AcceptNewRequest(StudioServer.Account account, string song)
    {
      var request = Store.AddRequest(song, "Some Director", "English", 3, DateTime.UtcNow.AddDays(-2));
      var (result, content) = Call<WebResults.RequestsAccept, Content>(cb => WebApi.RequestsAccept(account.Email, request.Id, cb));
      Assert.Equal(WebResults.RequestsAccept.Success, result);
      return content;
    }

    private static List<Content> AllContents() => Call<bool, List<Content>>(cb => WebApi.ContentsGet(cb)).Item2;

    private static Content ApprovedContent(StudioServer.Account account, string song)
    {
      var content = AcceptNewRequest(account, song);
      Assert.True(Call<bool>(cb => WebApi.TrustedSubmit(content.Id, cb)));
      return content;
    }

    [Fact]
    public void RegistrationIsCheckedAddedAndThenPending()
    {
      var email = UniqueEmail();
      Assert.Equal(WebResults.RegistrationsCheck.NotRegistered, Call<WebResults.RegistrationsCheck>(cb => WebApi.RegistrationsCheck(email, cb)));
      Assert.Equal(WebResults.RegistrationsCheck.InvalidEmail, Call<WebResults.RegistrationsCheck>(cb => WebApi.RegistrationsCheck("not-an-email", cb)));

      var data = new RegistrationData
      {
        Email = email, FirstName = "Ravi", LastName = "Kumar", Password = Password, Address1 = "1 Main Road", City = "Pune",
        State = "MH", ZipCode = "411001", Country = "IN", PrefixPhoneNumber = "+91", PhoneNumber = "9876543210",
        UploadedFiles = new[] { new RegistrationData.JsonFiles { content = "UEsDBA==", extension = "pdf", file_guid = "UPLOAD_FILE1_FIELD", title = "cv" } }
      };
      var codes = Call<WebResults.WebResponseType[]>(cb => WebApi.RegistrationsAdd(data, cb));
      Assert.Equal(WebResults.WebResponseType.USER_SAVED, codes[0]);
      Assert.Contains("\"file_guid\":\"UPLOAD_FILE1_FIELD\"", Store.Locked(() => Store.Accounts.Single(a => a.Email == email).Registration["files"]));

      Assert.Equal(WebResults.RegistrationsCheck.Registered, Call<WebResults.RegistrationsCheck>(cb => WebApi.RegistrationsCheck(email, cb)));
      // Not approved by the studio yet: the login is refused as inactive.
      Assert.Equal(WebResults.UserAuthenticate.InactiveUser, Call<WebResults.UserAuthenticate>(cb => WebApi.UserAuthenticate(email, Password, cb)));
    }

    [Fact]
    public void RegistrationWithEmptyNamesGivesTheFieldCodes()
    {
      var data = new RegistrationData
      {
        Email = UniqueEmail(), FirstName = "", LastName = "", Password = Password, Address1 = "x", City = "x", State = "x",
        ZipCode = "1", Country = "IN", PrefixPhoneNumber = "+91", PhoneNumber = "9876543210"
      };
      var codes = Call<WebResults.WebResponseType[]>(cb => WebApi.RegistrationsAdd(data, cb));
      Assert.Equal(new[] { WebResults.WebResponseType.FIRSTNAME_EMPTY, WebResults.WebResponseType.LASTNAME_EMPTY }, codes);
    }

    [Fact]
    public void LoginTellsWrongPasswordFromUnknownUser()
    {
      var account = Store.AddAccount(UniqueEmail(), Password, "Asha", approved: true);
      Assert.Equal(WebResults.UserAuthenticate.InvalidPassword, Call<WebResults.UserAuthenticate>(cb => WebApi.UserAuthenticate(account.Email, "wrong", cb)));
      Assert.Equal(WebResults.UserAuthenticate.InvalidUser, Call<WebResults.UserAuthenticate>(cb => WebApi.UserAuthenticate(UniqueEmail(), Password, cb)));
    }

    [Fact]
    public void SessionLoadsTheLoggedInUser()
    {
      var account = LogIn(trusted: true, teacher: true);
      var session = new GameObject("Session").AddComponent<SessionController>();

      Assert.True(Call<bool>(cb => session.TryLoad(account.Email, cb)));
      Assert.True(session.HasSession);
      Assert.Equal(account.Email, session.User.email);
      Assert.Equal("Asha", session.UserFirstName);
      Assert.True(session.User.IsTeacher);
      Assert.True(session.User.IsTrustedUser());
      Assert.False(session.User.AcceptedTerms);
      Assert.Equal(account.Token, session.User.personalToken);

      // An unknown user: the load fails and the session is gone.
      Assert.False(Call<bool>(cb => session.TryLoad(UniqueEmail(), cb)));
      Assert.False(session.HasSession);
    }

    [Fact]
    public void PasswordForgotAndChange()
    {
      var account = LogIn();
      Assert.Equal(WebResults.UserPasswordForgot.Success, Call<WebResults.UserPasswordForgot>(cb => WebApi.UserPasswordForgot(account.Email, cb)));
      Assert.Equal(WebResults.UserPasswordForgot.UserNotFound, Call<WebResults.UserPasswordForgot>(cb => WebApi.UserPasswordForgot(UniqueEmail(), cb)));

      Assert.Equal(WebResults.UserPasswordChange.InvalidPassword,
        Call<WebResults.UserPasswordChange>(cb => WebApi.UserPasswordChange(account.Email, "wrong", "newsecret", cb)));
      Assert.Equal(WebResults.UserPasswordChange.Success,
        Call<WebResults.UserPasswordChange>(cb => WebApi.UserPasswordChange(account.Email, Password, "newsecret", cb)));
      Assert.Equal(WebResults.UserAuthenticate.Success, Call<WebResults.UserAuthenticate>(cb => WebApi.UserAuthenticate(account.Email, "newsecret", cb)));
    }

    [Fact]
    public void DeletedAccountCannotLogIn()
    {
      var account = LogIn();
      var session = new GameObject("Session").AddComponent<SessionController>();
      Assert.Equal(WebResults.UserDelete.InvalidPassword, Call<WebResults.UserDelete>(cb => session.TryDeleteAccount(account.Id.ToString(), "wrong", cb)));
      Assert.Equal(WebResults.UserDelete.Success, Call<WebResults.UserDelete>(cb => session.TryDeleteAccount(account.Id.ToString(), Password, cb)));
      Assert.Equal(WebResults.UserAuthenticate.DeletedUser, Call<WebResults.UserAuthenticate>(cb => WebApi.UserAuthenticate(account.Email, Password, cb)));
    }

    [Fact]
    public void BuyerRequestIsListedAcceptedOnceAndBecomesWorkingContent()
    {
      var account = LogIn();
      var request = Store.AddRequest("Lag Ja Gale", "Madan Mohan", "Hindi", 9, DateTime.UtcNow.AddDays(-1));

      var (listed, requests) = Call<bool, List<Request>>(cb => WebApi.RequestsGet(cb));
      Assert.True(listed);
      var row = requests.Single(r => r.Id == request.Id);
      Assert.Equal(("Lag Ja Gale", "Madan Mohan", 9), (row.ContentName, row.MusicDirector, row.RequestsCounter));

      var (result, content) = Call<WebResults.RequestsAccept, Content>(cb => WebApi.RequestsAccept(account.Email, request.Id, cb));
      Assert.Equal(WebResults.RequestsAccept.Success, result);
      Assert.Equal(("Lag Ja Gale", "Madan Mohan", ContentState.Working), (content.Name, content.artist, content.State));
      // The producer has a month for it, so it is not endless.
      Assert.InRange(content.TimeForExpiration.TotalDays, 29, 31);

      Assert.Equal(WebResults.RequestsAccept.RequestTaken, Call<WebResults.RequestsAccept, Content>(cb => WebApi.RequestsAccept(account.Email, request.Id, cb)).Item1);
      Assert.DoesNotContain(Call<bool, List<Request>>(cb => WebApi.RequestsGet(cb)).Item2, r => r.Id == request.Id);
    }

    [Fact]
    public void ContentsComeByStateAndFollowStatusChanges()
    {
      var account = LogIn(trusted: true);
      var working = AcceptNewRequest(account, "Song A");
      var approved = ApprovedContent(account, "Song B");
      var session = new GameObject("Session").AddComponent<SessionController>();

      Assert.True(Call<bool>(cb => session.ChangeContentStatus(working, ContentState.ToApprove, cb)));

      var contents = AllContents();
      Assert.Equal(2, contents.Count);
      Assert.Equal(ContentState.ToApprove, contents.Single(c => c.Id == working.Id).State);
      var fromSecondList = contents.Single(c => c.Id == approved.Id);
      Assert.Equal(ContentState.Approved, fromSecondList.State);
      Assert.Equal(0, fromSecondList.NumberPurchases);
      Assert.True(fromSecondList.TimeForExpiration.TotalDays <= -7300);
    }

    [Fact]
    public void UploadedPackageIsDownloadedFromTheContentsFileUrl()
    {
      var account = LogIn();
      var content = AcceptNewRequest(account, "Song C");
      var package = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
      var session = new GameObject("Session").AddComponent<SessionController>();

      Assert.True(Call<bool>(cb => session.TryUploadContent(content, package, cb)));
      var (found, reloaded) = Call<bool, Content>(cb => WebApi.ContentGet(content.Id.ToString(), cb));
      Assert.True(found);

      // As ContentEditTab asks for it.
      var (downloaded, bytes) = Call<bool, byte[]>(cb => WebApi.GetDorderiaFile(reloaded.FileURL.Substring(2), cb));
      Assert.True(downloaded);
      Assert.Equal(package, bytes);
    }

    [Fact]
    public void TrustedSubmitApprovesAndPublishShowsTheContent()
    {
      var account = LogIn(trusted: true);
      var content = AcceptNewRequest(account, "Song D");
      var session = new GameObject("Session").AddComponent<SessionController>();
      Assert.True(Call<bool>(cb => session.TryLoad(account.Email, cb)));
      typeof(Commerce).GetField("session", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .SetValue(Commerce.Instance, session);

      Assert.True(Call<bool>(cb => session.TrySubmitContent(content, cb)));
      Assert.True(Call<bool>(cb => WebApi.ContentPublish(content.Id, cb)));

      var (_, published) = Call<bool, Content>(cb => WebApi.ContentGet(content.Id.ToString(), cb));
      Assert.Equal(ContentState.Approved, published.State);
      Assert.True(published.visible);
      Assert.True(published.songStage_id > 0);
    }

    [Fact]
    public void RemovalCheckAndDelete()
    {
      var account = LogIn(teacher: true);
      var fromRequest = AcceptNewRequest(account, "Song E");
      var session = new GameObject("Session").AddComponent<SessionController>();

      Assert.Equal(WebResults.ContentRemoveCheck.SongWillBeBackInThePool,
        Call<WebResults.ContentRemoveCheck>(cb => session.TryCheckContentRemoval(fromRequest.Id, cb)));
      Assert.Equal((true, WebResults.ContentRemove.Success),
        Call<bool, WebResults.ContentRemove>(cb => session.TryDeleteContent(fromRequest, cb)));
      Assert.Empty(AllContents());
      // Its buyer request is open again.
      Assert.Contains(Call<bool, List<Request>>(cb => WebApi.RequestsGet(cb)).Item2, r => r.ContentName == "Song E");

      var lessonId = Call<string, WebResults.ContentsAdd>(cb => WebApi.ContentAdd(new[] { "songName", "Scales", "musicDirector", "Asha", "flg_lesson", "1" }, cb)).Item1;
      var lesson = Call<bool, Content>(cb => WebApi.ContentGet(lessonId, cb)).Item2;
      Assert.True(lesson.IsLesson);
      Assert.Equal(WebResults.ContentRemoveCheck.IsLessonSong, Call<WebResults.ContentRemoveCheck>(cb => session.TryCheckContentRemoval(lesson.Id, cb)));
      Assert.Equal((true, WebResults.ContentRemove.Success), Call<bool, WebResults.ContentRemove>(cb => session.TryDeleteContent(lesson, cb)));
    }

    [Fact]
    public void NewSongBeyondTheWorkLimitIsRefusedAsSuch()
    {
      var account = LogIn();
      while (Store.Locked(() => Store.Contents.Count(c => c.OwnerId == account.Id)) < Store.WorkLimit) AcceptNewRequest(account, "Busy " + Guid.NewGuid());
      Assert.Equal(WebResults.ContentsAdd.ExceedAllowedWorkAmount,
        Call<string, WebResults.ContentsAdd>(cb => WebApi.ContentAdd(new[] { "songName", "One more", "musicDirector", "Asha", "flg_lesson", "0" }, cb)).Item2);
    }

    [Fact]
    public void SongInAnAlbumCannotBeDeleted()
    {
      var account = LogIn(trusted: true);
      var song = ApprovedContent(account, "Song F");
      var albumId = AddAlbum("Kept");
      Assert.Equal(WebResults.TrackResult.Success, Call<WebResults.TrackResult>(cb => WebApi.TrackAdd(new[] { "idAlbum", albumId, "numTracks", "1" }, cb)));
      Assert.Equal(WebResults.TrackResult.Success, Call<WebResults.TrackResult>(cb => WebApi.TrackUpdate(new[] { "idAlbum", albumId, "positionOrder", "1", "idSong", song.Id.ToString() }, cb)));

      Assert.Equal(WebResults.ContentRemoveCheck.UserDontHavePermissionToDeleteThisSong, Call<WebResults.ContentRemoveCheck>(cb => WebApi.CheckContentRemoval(song.Id, cb)));
      Assert.Equal((false, WebResults.ContentRemove.UserCantDeleteASongThatIsAttachedToAnAlbum),
        Call<bool, WebResults.ContentRemove>(cb => WebApi.ContentsDelete(song.Id, cb)));
    }

    private static string AddAlbum(string name)
    {
      var album = new Collection { Name = name, CollectionArtists = "Various", Genre = "Pop", Language = "English", YearPublished = "2020" };
      var (id, result) = Call<string, WebResults.AlbumAdd>(cb => WebApi.AlbumAdd(album.ToParameters(), cb));
      Assert.Equal(WebResults.AlbumAdd.Success, result);
      return id;
    }

    [Fact]
    public void AlbumIsAddedUpdatedListedAndDeleted()
    {
      LogIn();
      var invalid = new Collection { Name = "", Genre = "Pop" };
      Assert.Equal(WebResults.AlbumAdd.AlbumNameEmpty, Call<string, WebResults.AlbumAdd>(cb => WebApi.AlbumAdd(invalid.ToParameters(), cb)).Item2);

      var id = AddAlbum("First Cut");
      var update = new Collection { Id = int.Parse(id), Name = "Final Cut", CollectionArtists = "The Band", Genre = "Rock", YearPublished = "2021", Price = "4.99" };
      Assert.Equal((id, WebResults.AlbumAdd.Success), Call<string, WebResults.AlbumAdd>(cb => WebApi.AlbumUpdate(update.ToParameters(), cb)));
      update.YearPublished = "twenty";
      Assert.Equal(WebResults.AlbumAdd.ThisIsNotAYear, Call<string, WebResults.AlbumAdd>(cb => WebApi.AlbumUpdate(update.ToParameters(), cb)).Item2);

      var (listed, albums) = Call<bool, List<Collection>>(cb => WebApi.AlbumGetAll(cb));
      Assert.True(listed);
      var album = albums.Single();
      Assert.Equal(("Final Cut", "The Band", "Rock", "2021", "4.99", CollectionState.Working),
        (album.Name, album.GetVisibleCollectionArtists(), album.Genre, album.YearPublished, album.Price, album.State));

      Assert.True(Call<bool>(cb => WebApi.AlbumDelete(id, cb)));
      Assert.Empty(Call<bool, List<Collection>>(cb => WebApi.AlbumGetAll(cb)).Item2);
    }

    [Fact]
    public void TracksAreAddedFilledReorderedListedAndDeleted()
    {
      var account = LogIn(trusted: true);
      var first = ApprovedContent(account, "Track One");
      var second = ApprovedContent(account, "Track Two");
      var unapproved = AcceptNewRequest(account, "Track Draft");
      var session = new GameObject("Session").AddComponent<SessionController>();
      var albumId = AddAlbum("Tracks");

      for (var i = 0; i < 3; i++)
      {
        Assert.Equal(WebResults.TrackResult.Success, Call<WebResults.TrackResult>(cb => session.TryAddTrackToCollection(albumId, cb)));
      }

      Assert.Equal(WebResults.TrackResult.SongNeedToBeApproved, Call<WebResults.TrackResult>(cb => session.TryUpdateTrack(albumId, "1", unapproved.Id.ToString(), cb)));
      Assert.Equal(WebResults.TrackResult.PositionGreaterThanMaxPosition, Call<WebResults.TrackResult>(cb => session.TryUpdateTrack(albumId, "4", first.Id.ToString(), cb)));
      Assert.Equal(WebResults.TrackResult.Success, Call<WebResults.TrackResult>(cb => session.TryUpdateTrack(albumId, "1", first.Id.ToString(), cb)));
      Assert.Equal(WebResults.TrackResult.Success, Call<WebResults.TrackResult>(cb => session.TryUpdateTrack(albumId, "2", second.Id.ToString(), cb)));
      Assert.Equal(WebResults.TrackResult.Success, Call<WebResults.TrackResult>(cb => session.TryReorderTrackForCollection(albumId, "2", "1", cb)));
      Assert.True(Call<bool>(cb => session.TryDeleteTrackForCollection(albumId, "3", cb)));

      var (listed, tracks) = Call<bool, List<TrackData>>(cb => session.TryUpdateTracksForCollection(albumId, cb));
      Assert.True(listed);
      Assert.Equal(new[] { "1", "2" }, tracks.Select(t => t.TrackOrder));
      Assert.Equal(new[] { "Track Two", "Track One" }, tracks.Select(t => t.Song.Name));
    }

    [Fact]
    public void AlbumPublishesOnlyWithEveryTrackFilled()
    {
      var account = LogIn(trusted: true);
      var song = ApprovedContent(account, "Only Song");
      var session = new GameObject("Session").AddComponent<SessionController>();
      var albumId = AddAlbum("To Publish");

      Assert.Equal(WebResults.AlbumPublish.YouCantPublishWithoutTracks, Call<WebResults.AlbumPublish>(cb => session.TryPublishCollection(albumId, cb)));
      Call<WebResults.TrackResult>(cb => session.TryAddTrackToCollection(albumId, cb));
      Assert.Equal(WebResults.AlbumPublish.ThisAlbumHasMissingSongs, Call<WebResults.AlbumPublish>(cb => session.TryPublishCollection(albumId, cb)));
      Call<WebResults.TrackResult>(cb => session.TryUpdateTrack(albumId, "1", song.Id.ToString(), cb));
      Assert.Equal(WebResults.AlbumPublish.Success, Call<WebResults.AlbumPublish>(cb => session.TryPublishCollection(albumId, cb)));
      Assert.Equal(WebResults.AlbumPublish.YouCantPublishThisAlbumTwice, Call<WebResults.AlbumPublish>(cb => session.TryPublishCollection(albumId, cb)));

      Assert.Equal(CollectionState.Published, Call<bool, List<Collection>>(cb => session.TryGetAllCollections(cb)).Item2.Single().State);
    }

    [Fact]
    public void NotificationsAreListedAndRead()
    {
      var account = LogIn();
      var session = new GameObject("Session").AddComponent<SessionController>();
      var unread = new NotificationParameters { NotificationState = NotificationState.Unread };

      var (listed, notifications) = Call<bool, List<NotificationData>>(cb => session.TryUpdateNotifications(account.Email, unread, cb));
      Assert.True(listed);
      var welcome = Assert.Single(notifications);
      Assert.True(welcome.Unread);
      Assert.StartsWith("Welcome", welcome.Message);
      Assert.True(welcome.ElapsedTimeSinceAdded < TimeSpan.FromMinutes(1));

      Assert.True(Call<bool>(cb => session.TryReadNotifications(welcome.Id, cb)));
      // None unread is still a success, with an empty list.
      var (stillListed, none) = Call<bool, List<NotificationData>>(cb => session.TryUpdateNotifications(account.Email, unread, cb));
      Assert.True(stillListed);
      Assert.Empty(none);
      var all = Call<bool, List<NotificationData>>(cb => session.TryUpdateNotifications(account.Email, new NotificationParameters { NotificationState = NotificationState.All }, cb)).Item2;
      Assert.False(Assert.Single(all).Unread);
    }

    [Fact]
    public void TermsAreAccepted()
    {
      var account = LogIn();
      var session = new GameObject("Session").AddComponent<SessionController>();
      Assert.True(Call<bool>(cb => session.TryMarkTermsRead(account.Email, cb)));
      Assert.True(account.AcceptedTerms);
    }

    [Fact]
    public void StudioListsOfGenresLanguagesAndTags()
    {
      var (genresOk, genres) = Call<bool, IEnumerable<string>>(cb => Studio.WebAPI.GenresGet(cb));
      var (languagesOk, languages) = Call<bool, IEnumerable<string>>(cb => Studio.WebAPI.LanguagesGet(cb));
      var (tagsOk, tags) = Call<bool, IEnumerable<string>>(cb => Studio.WebAPI.TagsGet(cb));
      Assert.True(genresOk && languagesOk && tagsOk);
      Assert.Equal(Store.Genres, genres);
      Assert.Equal(Store.Languages, languages);
      Assert.Equal(Store.Tags, tags);
    }

    [Fact]
    public void HeadersSignTheTimeAndCarryThePersonalToken()
    {
      WebAuthentication.SetPersonalToken("token-123");
      var headers = WebAuthentication.GetHeaders();
      Assert.Equal("token-123", headers["Personal-Token"]);

      var parts = Encoding.UTF8.GetString(Convert.FromBase64String(headers["X-Authorization"])).Split(':');
      var hash = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(parts[1] + "YOUR_CONSTANT_KEY"))).ToLowerInvariant();
      Assert.Equal(hash, parts[0]);
      Assert.InRange(long.Parse(parts[1]), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds());

      WebAuthentication.SetPersonalToken(null);
      Assert.False(WebAuthentication.GetHeaders().ContainsKey("Personal-Token"));
    }
  }
}
