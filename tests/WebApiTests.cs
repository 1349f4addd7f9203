/*
 * Exercises the web API and the session controller end to end against the studio server reached
 * through Store and Call. Call takes a lambda that starts a callback-style request and returns the
 * callback's argument, or a tuple when there are two. The tests cover registration checks, login
 * and session loading, and account deletion. They follow content from an accepted buyer request
 * through approval, publishing and removal, and also check the work limit, albums with their
 * tracks, terms, studio lists and request header signing. Every account uses UniqueEmail, so tests
 * sharing one Store don't collide. The helpers build on each other: LogIn, then AcceptNewRequest,
 * then ApprovedContent.
 */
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

    /// <summary>
    /// The seeded request is dated two days back. Accepting it by the account's email returns the
    /// new Content owned by that account.
    /// </summary>
    private static Content AcceptNewRequest(StudioServer.Account account, string song)
    {
      var request = Store.AddRequest(song, "Some Director", "English", 3, DateTime.UtcNow.AddDays(-2));
      var (result, content) = Call<WebResults.RequestsAccept, Content>(cb => WebApi.RequestsAccept(account.Email, request.Id, cb));
      Assert.Equal(WebResults.RequestsAccept.Success, result);
      return content;
    }

    /// <summary>
    /// Drops the success flag and returns only the list.
    /// </summary>
    private static List<Content> AllContents() => Call<bool, List<Content>>(cb => WebApi.ContentsGet(cb)).Item2;

    private static Content ApprovedContent(StudioServer.Account account, string song)
    {
      var content = AcceptNewRequest(account, song);
      // TrustedSubmit must succeed. Contents from this helper are expected to be Approved in later
      // listings.
      Assert.True(Call<bool>(cb => WebApi.TrustedSubmit(content.Id, cb)));
      return content;
    }

    [Fact]
    public void RegistrationWithEmptyNamesGivesTheFieldCodes()
    {
      var data = new RegistrationData
      {
        Email = UniqueEmail(), FirstName = "", LastName = "", Password = Password, Address1 = "x", City = "x", State = "x",
        ZipCode = "1", Country = "IN", PrefixPhoneNumber = "+91", PhoneNumber = "9876543210"
      };
      // Every other field is filled, so only the two name codes come back, first name before last
      // name.
      var codes = Call<WebResults.WebResponseType[]>(cb => WebApi.RegistrationsAdd(data, cb));
      Assert.Equal(new[] { WebResults.WebResponseType.FIRSTNAME_EMPTY, WebResults.WebResponseType.LASTNAME_EMPTY }, codes);
    }

    [Fact]
    public void SessionLoadsTheLoggedInUser()
    {
      var account = LogIn(trusted: true, teacher: true);
      var session = new GameObject("Session").AddComponent<SessionController>();

      Assert.True(Call<bool>(cb => session.TryLoad(account.Email, cb)));
      Assert.True(session.HasSession);
      Assert.Equal(account.Email, session.User.email);
      // UserFirstName is expected to be the first word of the full name given when the account was
      // created.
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
    public void DeletedAccountCannotLogIn()
    {
      var account = LogIn();
      var session = new GameObject("Session").AddComponent<SessionController>();
      // The wrong password gives InvalidPassword and leaves the account in place, so the next call
      // with the right password can succeed. The account id is passed as a string.
      Assert.Equal(WebResults.UserDelete.InvalidPassword, Call<WebResults.UserDelete>(cb => session.TryDeleteAccount(account.Id.ToString(), "wrong", cb)));
      Assert.Equal(WebResults.UserDelete.Success, Call<WebResults.UserDelete>(cb => session.TryDeleteAccount(account.Id.ToString(), Password, cb)));
      // Logging in after deletion must report DeletedUser rather than a generic failure.
      Assert.Equal(WebResults.UserAuthenticate.DeletedUser, Call<WebResults.UserAuthenticate>(cb => WebApi.UserAuthenticate(account.Email, Password, cb)));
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
      // ContentsGet returns working and approved contents in one list. The approved one has no
      // purchases and a TimeForExpiration of at most −7300 days.
      Assert.Equal(2, contents.Count);
      Assert.Equal(ContentState.ToApprove, contents.Single(c => c.Id == working.Id).State);
      var fromSecondList = contents.Single(c => c.Id == approved.Id);
      Assert.Equal(ContentState.Approved, fromSecondList.State);
      Assert.Equal(0, fromSecondList.NumberPurchases);
      Assert.True(fromSecondList.TimeForExpiration.TotalDays <= -7300);
    }

    [Fact]
    public void TrustedSubmitApprovesAndPublishShowsTheContent()
    {
      var account = LogIn(trusted: true);
      var content = AcceptNewRequest(account, "Song D");
      var session = new GameObject("Session").AddComponent<SessionController>();
      Assert.True(Call<bool>(cb => session.TryLoad(account.Email, cb)));
      // Reflection points the Commerce singleton's private session field at this loaded session
      // before submitting.
      typeof(Commerce).GetField("session", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .SetValue(Commerce.Instance, session);

      Assert.True(Call<bool>(cb => session.TrySubmitContent(content, cb)));
      Assert.True(Call<bool>(cb => WebApi.ContentPublish(content.Id, cb)));

      // ContentGet takes the id as a string.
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

      // Content made from a buyer request reports that its song returns to the pool. After
      // deletion no contents remain and the request is listed again under the same song name.
      Assert.Equal(WebResults.ContentRemoveCheck.SongWillBeBackInThePool,
        Call<WebResults.ContentRemoveCheck>(cb => session.TryCheckContentRemoval(fromRequest.Id, cb)));
      Assert.Equal((true, WebResults.ContentRemove.Success),
        Call<bool, WebResults.ContentRemove>(cb => session.TryDeleteContent(fromRequest, cb)));
      Assert.Empty(AllContents());
      // Its buyer request is open again.
      Assert.Contains(Call<bool, List<Request>>(cb => WebApi.RequestsGet(cb)).Item2, r => r.ContentName == "Song E");

      // ContentAdd takes a flat array of alternating names and values; flg_lesson "1" marks a
      // lesson. The call gives back the new id as a string together with a result code.
      var lessonId = Call<string, WebResults.ContentsAdd>(cb => WebApi.ContentAdd(new[] { "songName", "Scales", "musicDirector", "Asha", "flg_lesson", "1" }, cb)).Item1;
      var lesson = Call<bool, Content>(cb => WebApi.ContentGet(lessonId, cb)).Item2;
      Assert.True(lesson.IsLesson);
      // A lesson gets its own removal-check code, but deleting it still succeeds.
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
      // numTracks 1 creates one track slot on the album, and TrackUpdate fills position 1 with the
      // song.
      Assert.Equal(WebResults.TrackResult.Success, Call<WebResults.TrackResult>(cb => WebApi.TrackAdd(new[] { "idAlbum", albumId, "numTracks", "1" }, cb)));
      Assert.Equal(WebResults.TrackResult.Success, Call<WebResults.TrackResult>(cb => WebApi.TrackUpdate(new[] { "idAlbum", albumId, "positionOrder", "1", "idSong", song.Id.ToString() }, cb)));

      // Once the song is on an album, the removal check reports no permission, and deletion
      // returns false with the attached-to-album code.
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
    public void AlbumPublishesOnlyWithEveryTrackFilled()
    {
      var account = LogIn(trusted: true);
      var song = ApprovedContent(account, "Only Song");
      var session = new GameObject("Session").AddComponent<SessionController>();
      var albumId = AddAlbum("To Publish");

      // The order matters: with no tracks, publishing is refused; one empty slot gives the
      // missing-songs code; filling it allows publishing; a second publish is refused. The add and
      // update results themselves are not checked.
      Assert.Equal(WebResults.AlbumPublish.YouCantPublishWithoutTracks, Call<WebResults.AlbumPublish>(cb => session.TryPublishCollection(albumId, cb)));
      Call<WebResults.TrackResult>(cb => session.TryAddTrackToCollection(albumId, cb));
      Assert.Equal(WebResults.AlbumPublish.ThisAlbumHasMissingSongs, Call<WebResults.AlbumPublish>(cb => session.TryPublishCollection(albumId, cb)));
      Call<WebResults.TrackResult>(cb => session.TryUpdateTrack(albumId, "1", song.Id.ToString(), cb));
      Assert.Equal(WebResults.AlbumPublish.Success, Call<WebResults.AlbumPublish>(cb => session.TryPublishCollection(albumId, cb)));
      Assert.Equal(WebResults.AlbumPublish.YouCantPublishThisAlbumTwice, Call<WebResults.AlbumPublish>(cb => session.TryPublishCollection(albumId, cb)));

      // Exactly one collection is expected in the list, and it must now be Published.
      Assert.Equal(CollectionState.Published, Call<bool, List<Collection>>(cb => session.TryGetAllCollections(cb)).Item2.Single().State);
    }

    [Fact]
    public void TermsAreAccepted()
    {
      var account = LogIn();
      var session = new GameObject("Session").AddComponent<SessionController>();
      Assert.True(Call<bool>(cb => session.TryMarkTermsRead(account.Email, cb)));
      // The Store's own account object shows AcceptedTerms right after the call returns.
      Assert.True(account.AcceptedTerms);
    }

    [Fact]
    public void StudioListsOfGenresLanguagesAndTags()
    {
      var (genresOk, genres) = Call<bool, IEnumerable<string>>(cb => Studio.WebAPI.GenresGet(cb));
      var (languagesOk, languages) = Call<bool, IEnumerable<string>>(cb => Studio.WebAPI.LanguagesGet(cb));
      var (tagsOk, tags) = Call<bool, IEnumerable<string>>(cb => Studio.WebAPI.TagsGet(cb));
      Assert.True(genresOk && languagesOk && tagsOk);
      // The lists must match the Store's, in the same order.
      Assert.Equal(Store.Genres, genres);
      Assert.Equal(Store.Languages, languages);
      Assert.Equal(Store.Tags, tags);
    }

    [Fact]
    public void HeadersSignTheTimeAndCarryThePersonalToken()
    {
      WebAuthentication.SetPersonalToken("token-123");
      var before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
      var headers = WebAuthentication.GetHeaders();
      var after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
      Assert.Equal("token-123", headers["Personal-Token"]);

      // X-Authorization decodes from Base64 to UTF-8 text of the form hash:timestamp. The hash
      // must equal the lowercase hex SHA-256 of the timestamp text followed by the key string. The
      // timestamp must lie between the Unix seconds taken just before and just after.
      var parts = Encoding.UTF8.GetString(Convert.FromBase64String(headers["X-Authorization"])).Split(':');
      var hash = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(parts[1] + "YOUR_CONSTANT_KEY"))).ToLowerInvariant();
      Assert.Equal(hash, parts[0]);
      Assert.InRange(long.Parse(parts[1]), before, after);

      // A null token removes the Personal-Token header; it also leaves the shared token cleared
      // for tests that run later.
      WebAuthentication.SetPersonalToken(null);
      Assert.False(WebAuthentication.GetHeaders().ContainsKey("Personal-Token"));
    }
  }
}
