// Stand-in for the studio's web server: the data it holds in memory and the rules of each request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace StudioServer
{
    /// <summary>The answer to one request: success or error, the data and the result codes.</summary>
    public sealed class Reply
    {
        public bool Success;
        public object Data;
        public List<int> Codes = new List<int>();

        public static Reply Ok(object data = null, params int[] codes) => new Reply { Success = true, Data = data, Codes = codes.ToList() };
        public static Reply Error(params int[] codes) => new Reply { Success = false, Codes = codes.ToList() };
    }

    /// <summary>Result codes the client reads (its WebResults.WebResponseType).</summary>
    public static class Codes
    {
        public const int InvalidPassword = 1, InvalidCity = 2, InvalidState = 3, InvalidZipCode = 4, FirstNameEmpty = 5,
            LastNameEmpty = 6, InvalidEmail = 7, EmailAlreadyExists = 8, InvalidCountryCode = 9, InvalidPhoneNumber = 10,
            InvalidAddress = 13, UserSaved = 200, InactiveUser = 201, UserNotFound = 401, UnapprovedUser = 402,
            InvalidProducer = 403, ExceedAllowedWorkAmount = 600, SongAlreadyRegistered = 700, FlgLessonMustBe0Or1 = 701,
            OnlyATeacherCanCreateALesson = 702, ProducerIdEmpty = 44, AlbumNameEmpty = 45, GenreEmpty = 46,
            ProducerNotAllowed = 50, ThisIsNotAYear = 51, PriceInvalid = 52, InvalidCopyright = 53, AlbumIdEmpty = 54,
            PositionOrderEmpty = 56, AlbumIdInvalid = 57, SongIdInvalid = 58, PositionOrderInvalid = 59, AlbumNotFound = 61,
            PositionGreaterThanMax = 63, AlbumAlreadyPublished = 67, AlbumWithoutTracks = 68, AlbumMissingSong = 69,
            SongBackInThePool = 70, SongWillBeDeleted = 71, UserCantRemoveSong = 72, LessonHasRelationsWithAnAlbum = 75,
            DeletedUser = 76, NoResultsFound = 304, MissingFile = 500, TrackInvalid = 62;
    }

    public sealed class Account
    {
        public int Id;
        public string Email, Password, FirstName, LastName, Background = "", ExternalLink, Token;
        public bool Approved, Active = true, Deleted, Teacher, Trusted, AcceptedTerms, TestUser;
        public Dictionary<string, string> Registration = new Dictionary<string, string>();
    }

    public sealed class ContentItem
    {
        public int Id, OwnerId, Status, StageId, PlayedTimes, UniqueUsersPlay;
        public int? RequestId;
        public string SongName = "", SongArtist = "", MusicDirector = "", Lyricist = "", Language = "", MovieName = "", Album = "";
        public bool Lesson, Visible;
        public DateTime Updated;
        public DateTime? Expiration;
        public byte[] File;
    }

    /// <summary>A sale of a content: a demo (borrowed) or a purchase, on that day.</summary>
    public sealed class Sale
    {
        public int ContentId;
        public bool Purchase;
        public DateTime When;
    }

    public sealed class BuyerRequest
    {
        public int Id, Count;
        public string SongName = "", MusicDirector = "", SongArtist = "", Lyricist = "", Language = "";
        public DateTime Added;
        public int? TakenByContent;
    }

    public sealed class Album
    {
        public int Id, OwnerId;
        public int? StageId;
        public string Name = "", Artist = "", Language = "", Description = "", Year = "", Cover = "", Genre = "", Price = "", Copyright = "";
        public byte[] CoverImage;
        public List<Track> Tracks = new List<Track>();
    }

    public sealed class Track
    {
        public int Id;
        public int? SongId;
        public DateTime Added;
    }

    /// <summary>A node of a teacher's classes: a class, module, topic or lesson (ParentId 0 for a class).</summary>
    public sealed class ClassNode
    {
        public int Id, OwnerId, ParentId, NumOrder, Difficulty, SongId;
        public string NodeType = "", Title = "", Description = "", VideoURL = "", PreRequiredId = "0", Cover = "";
        public bool Active, Public;
    }

    public sealed class Notification
    {
        public int Id, UserId;
        public string Message;
        public bool Read;
        public DateTime Added;
    }

    /// <summary>
    /// Everything the server knows. All requests go through one lock, so the rules see a
    /// consistent state.
    /// </summary>
    public sealed class StudioStore
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly object gate = new object();
        private int nextId = 1;

        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<ContentItem> Contents = new List<ContentItem>();
        public readonly List<BuyerRequest> Requests = new List<BuyerRequest>();
        public readonly List<Sale> Sales = new List<Sale>();
        public readonly List<Album> Albums = new List<Album>();
        public readonly List<Notification> Notifications = new List<Notification>();
        public readonly List<ClassNode> ClassNodes = new List<ClassNode>();
        public readonly List<string> Genres = new List<string>();
        public readonly List<string> Languages = new List<string>();
        public readonly List<string> Tags = new List<string>();
        public readonly List<string> TermsPages = new List<string>();
        public readonly List<KeyValuePair<string, string>> HelpQuestions = new List<KeyValuePair<string, string>>();

        /// <summary>How many contents a producer may have in Working state at once.</summary>
        public int WorkLimit { get; set; } = 5;

        /// <summary>Days a producer has to finish a song taken from a buyer request.</summary>
        public int RequestDays { get; set; } = 30;

        /// <summary>The key both sides put into X-Authorization's hash.</summary>
        public string ConstantKey { get; set; } = "YOUR_CONSTANT_KEY";

        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        public DateTime Now => Clock();

        public T Locked<T>(Func<T> action)
        {
            lock (gate)
            {
                return action();
            }
        }

        private int NewId() => nextId++;

        // ------------------------------------------------------------------ seed

        /// <summary>The data a fresh server starts with: lists, terms, help, a few buyer requests, a producer with two songs on sale
        /// and their sales of the last three months, a trusted producer and a teacher.</summary>
        public static StudioStore CreateSeeded()
        {
            var store = new StudioStore();
            store.Genres.AddRange(new[] { "Pop", "Rock", "Jazz", "Classical", "Folk", "Film", "Other" });
            store.Languages.AddRange(new[] { "English", "Hindi", "Spanish", "Tamil", "Japanese" });
            store.Tags.AddRange(new[] { "Beginner", "Intermediate", "Advanced", "Duet", "Instrumental" });
            store.TermsPages.AddRange(new[]
            {
                "1. The producer keeps the rights to the arrangements it uploads and grants the studio the right to sell them.",
                "2. Sales are paid monthly; the studio keeps its share as published on the studio's site.",
                "3. Either side may end this agreement by e-mail; published songs stay on sale for thirty days after that."
            });
            store.HelpQuestions.Add(new KeyValuePair<string, string>("How do I start a song?", "Accept a buyer request or create a new song from the Contents tab."));
            store.HelpQuestions.Add(new KeyValuePair<string, string>("When am I paid?", "Sales are paid at the end of each month."));
            var now = store.Now;
            store.AddRequest("Hotel California", "Eagles", "English", 42, now.AddDays(-3));
            store.AddRequest("Kansas City", "Wilbert Harrison", "English", 7, now.AddDays(-10));
            store.AddRequest("Mack the Knife", "Bobby Darin", "English", 12, now.AddDays(-1));
            var producer = store.AddAccount("producer@studio.example", "studio123", "Demo Producer", approved: true);
            store.AddAccount("trusted@studio.example", "studio123", "Trusted Producer", approved: true, trusted: true);
            store.AddAccount("teacher@studio.example", "studio123", "Demo Teacher", approved: true, teacher: true);
            foreach (var (song, sales) in new[] { ("Summer Rain", new[] { (12, 3), (20, 5), (8, 2) }), ("Night Drive", new[] { (5, 1), (9, 4), (15, 6) }) })
            {
                var content = new ContentItem
                {
                    Id = store.NewId(), OwnerId = producer.Id, SongName = song, MusicDirector = "Demo Producer", Language = "English", Status = 2, Updated = now
                };
                store.Contents.Add(content);
                for (var month = 0; month < sales.Length; month++)
                {
                    store.AddSales(content, now.AddMonths(month - sales.Length + 1), sales[month].Item1, sales[month].Item2);
                }
            }

            return store;
        }

        public Account AddAccount(string email, string password, string firstName, bool approved, bool teacher = false, bool trusted = false)
        {
            lock (gate)
            {
                var account = new Account
                {
                    Id = NewId(), Email = email, Password = password, FirstName = firstName, LastName = "",
                    Approved = approved, Teacher = teacher, Trusted = trusted
                };
                Accounts.Add(account);
                Notify(account, "Welcome to the studio, " + firstName + "!");
                return account;
            }
        }

        /// <summary>Records demos (borrowed) and purchases of the content on that day.</summary>
        public void AddSales(ContentItem content, DateTime when, int demos, int purchases)
        {
            lock (gate)
            {
                for (var n = 0; n < demos + purchases; n++)
                {
                    Sales.Add(new Sale { ContentId = content.Id, Purchase = n >= demos, When = when });
                }
            }
        }

        public BuyerRequest AddRequest(string songName, string musicDirector, string language, int count, DateTime added)
        {
            lock (gate)
            {
                var request = new BuyerRequest { Id = NewId(), SongName = songName, MusicDirector = musicDirector, Language = language, Count = count, Added = added };
                Requests.Add(request);
                return request;
            }
        }

        private void Notify(Account account, string message)
        {
            Notifications.Add(new Notification { Id = NewId(), UserId = account.Id, Message = message, Added = Now });
        }

        // ------------------------------------------------------------------ authentication

        /// <summary>X-Authorization = Base64(sha256hex(seconds + key) + ":" + seconds), within five minutes of now.</summary>
        public bool IsSigned(string header)
        {
            if (string.IsNullOrEmpty(header))
            {
                return false;
            }

            string text;
            try
            {
                text = Encoding.UTF8.GetString(Convert.FromBase64String(header));
            }
            catch (FormatException)
            {
                return false;
            }

            var parts = text.Split(':');
            if (parts.Length != 2 || !long.TryParse(parts[1], out var seconds))
            {
                return false;
            }

            var expected = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(parts[1] + ConstantKey))).ToLowerInvariant();
            var age = Math.Abs(new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds() - seconds);
            return expected == parts[0] && age <= 300;
        }

        public Account ByToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            lock (gate)
            {
                return Accounts.FirstOrDefault(a => a.Token == token && !a.Deleted);
            }
        }

        // ------------------------------------------------------------------ producers

        public Reply Authenticate(Form form)
        {
            lock (gate)
            {
                var account = Accounts.FirstOrDefault(a => Same(a.Email, form["email"]));
                if (account == null)
                {
                    return Reply.Error(Codes.UserNotFound);
                }

                if (account.Deleted)
                {
                    return Reply.Error(Codes.DeletedUser);
                }

                if (account.Password != form["password"])
                {
                    return Reply.Error(Codes.InvalidPassword);
                }

                if (!account.Approved)
                {
                    return Reply.Error(Codes.UnapprovedUser);
                }

                if (!account.Active)
                {
                    return Reply.Error(Codes.InactiveUser);
                }

                account.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                return Reply.Ok(UserJson(account));
            }
        }

        public Reply GetUser(Account caller, string email)
        {
            lock (gate)
            {
                if (!Same(caller.Email, email))
                {
                    return Reply.Error(Codes.InvalidProducer);
                }

                return Reply.Ok(UserJson(caller));
            }
        }

        public Reply SaveUser(Account caller, Form form)
        {
            lock (gate)
            {
                caller.ExternalLink = form.Has("externalLink") ? form["externalLink"] : caller.ExternalLink;
                caller.Background = form.Has("background") ? form["background"] : caller.Background;
                return Reply.Ok();
            }
        }

        public Reply ChangePassword(Account caller, Form form)
        {
            lock (gate)
            {
                if (!Same(caller.Email, form["email"]) || caller.Password != form["password"])
                {
                    return Reply.Error(Codes.InvalidPassword);
                }

                if (form["newPwd"].Length < 6)
                {
                    return Reply.Error(Codes.InvalidPassword);
                }

                caller.Password = form["newPwd"];
                return Reply.Ok();
            }
        }

        public Reply ForgotPassword(string email)
        {
            lock (gate)
            {
                var account = Accounts.FirstOrDefault(a => Same(a.Email, email) && !a.Deleted);
                if (account == null)
                {
                    return Reply.Error(Codes.UserNotFound);
                }

                return Reply.Ok();
            }
        }

        public Reply DeleteProducer(Account caller, string id, Form form)
        {
            lock (gate)
            {
                if (caller.Id.ToString(CultureInfo.InvariantCulture) != id)
                {
                    return Reply.Error(Codes.InvalidProducer);
                }

                if (form.Has("password") && form["password"] != caller.Password)
                {
                    return Reply.Error(Codes.InvalidPassword);
                }

                caller.Deleted = true;
                caller.Token = null;
                return Reply.Ok();
            }
        }

        public Reply AcceptTerms(Account caller, Form form)
        {
            lock (gate)
            {
                if (!Same(caller.Email, form["email"]))
                {
                    return Reply.Error(Codes.InvalidProducer);
                }

                caller.AcceptedTerms = true;
                return Reply.Ok();
            }
        }

        // ------------------------------------------------------------------ registrations

        public Reply CheckRegistration(string email)
        {
            lock (gate)
            {
                if (!IsEmail(email))
                {
                    return Reply.Error(Codes.InvalidEmail);
                }

                return Accounts.Any(a => Same(a.Email, email)) ? Reply.Ok() : Reply.Error(Codes.UserNotFound);
            }
        }

        public Reply Register(Form form)
        {
            lock (gate)
            {
                var codes = new List<int>();
                var email = form["email"];
                if (!IsEmail(email)) codes.Add(Codes.InvalidEmail);
                else if (Accounts.Any(a => Same(a.Email, email))) codes.Add(Codes.EmailAlreadyExists);
                if (form["firstName"].Trim().Length == 0) codes.Add(Codes.FirstNameEmpty);
                if (form["lastName"].Trim().Length == 0) codes.Add(Codes.LastNameEmpty);
                if (form["password"].Length < 6) codes.Add(Codes.InvalidPassword);
                if (form["address1"].Trim().Length == 0) codes.Add(Codes.InvalidAddress);
                if (form["city"].Trim().Length == 0) codes.Add(Codes.InvalidCity);
                if (form["state"].Trim().Length == 0) codes.Add(Codes.InvalidState);
                if (form["zipCode"].Trim().Length == 0) codes.Add(Codes.InvalidZipCode);
                if (!Regex.IsMatch(form["countryCode"], "^[A-Za-z]{2,3}$")) codes.Add(Codes.InvalidCountryCode);
                if (!Regex.IsMatch(form["phoneNumber"], @"^\+?[0-9]{6,16}$")) codes.Add(Codes.InvalidPhoneNumber);
                if (codes.Count > 0)
                {
                    return Reply.Error(codes.ToArray());
                }

                var account = new Account
                {
                    Id = NewId(), Email = email, Password = form["password"], FirstName = form["firstName"],
                    LastName = form["lastName"], Background = form["background"], Teacher = form["flg_teacher"] == "1",
                    TestUser = form["testUser"] == "true", Approved = false
                };
                foreach (var key in form.Keys)
                {
                    account.Registration[key] = form[key];
                }

                Accounts.Add(account);
                return Reply.Ok(null, Codes.UserSaved);
            }
        }

        // ------------------------------------------------------------------ buyer requests

        public Reply ListRequests(Form form)
        {
            lock (gate)
            {
                var language = form["language"];
                DateTime.TryParse(form["since_date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var since);
                var list = Requests
                    .Where(r => r.TakenByContent == null)
                    .Where(r => language.Length == 0 || Same(r.Language, language))
                    .Where(r => r.Added >= since)
                    .OrderByDescending(r => r.Count)
                    .Select(r => (object)new Dictionary<string, object>
                    {
                        ["id"] = Str(r.Id), ["songName"] = r.SongName, ["musicDirector"] = r.MusicDirector,
                        ["songArtist"] = r.SongArtist, ["lyricist"] = r.Lyricist, ["numberOfRequests"] = Str(r.Count),
                        ["dat_added"] = r.Added.ToString(DateFormat, CultureInfo.InvariantCulture)
                    })
                    .ToList();
                return Reply.Ok(list);
            }
        }

        public Reply AcceptRequest(Account caller, Form form)
        {
            lock (gate)
            {
                var request = Requests.FirstOrDefault(r => Str(r.Id) == form["id"]);
                if (request == null || request.TakenByContent != null)
                {
                    return Reply.Error(Codes.SongAlreadyRegistered);
                }

                if (WorkingCount(caller) >= WorkLimit)
                {
                    return Reply.Error(Codes.ExceedAllowedWorkAmount);
                }

                var content = new ContentItem
                {
                    Id = NewId(), OwnerId = caller.Id, SongName = request.SongName, MusicDirector = request.MusicDirector,
                    SongArtist = request.SongArtist, Lyricist = request.Lyricist, Language = request.Language,
                    Status = 0, Updated = Now, Expiration = Now.AddDays(RequestDays), RequestId = request.Id
                };
                Contents.Add(content);
                request.TakenByContent = content.Id;
                return Reply.Ok(new Dictionary<string, object> { ["id"] = Str(content.Id) });
            }
        }

        // ------------------------------------------------------------------ contents

        public Reply AddContent(Account caller, Form form)
        {
            lock (gate)
            {
                var lesson = form["flg_lesson"];
                if (lesson.Length > 0 && lesson != "0" && lesson != "1")
                {
                    return Reply.Error(Codes.FlgLessonMustBe0Or1);
                }

                if (lesson == "1" && !caller.Teacher)
                {
                    return Reply.Error(Codes.OnlyATeacherCanCreateALesson);
                }

                if (lesson != "1" && Contents.Any(c => !c.Lesson && Same(c.SongName, form["songName"]) && Same(c.MusicDirector, form["musicDirector"])))
                {
                    return Reply.Error(Codes.SongAlreadyRegistered);
                }

                if (WorkingCount(caller) >= WorkLimit)
                {
                    return Reply.Error(Codes.ExceedAllowedWorkAmount);
                }

                var content = new ContentItem
                {
                    Id = NewId(), OwnerId = caller.Id, SongName = form["songName"], MusicDirector = form["musicDirector"],
                    SongArtist = form["songArtist"], Lyricist = form["lyricist"], MovieName = form["movieName"],
                    Album = form["album"], Language = form["language"], Lesson = lesson == "1", Updated = Now
                };
                Contents.Add(content);
                return Reply.Ok(new Dictionary<string, object> { ["id"] = Str(content.Id) });
            }
        }

        /// <summary>
        /// The contents of one state: [ [own contents in that state], [approved contents with analytics] ];
        /// approved ones are only in the second list of state 2, so the four calls give each content once.
        /// </summary>
        public Reply ListContents(Account caller, string state)
        {
            lock (gate)
            {
                if (!int.TryParse(state, out var status) || status < 0 || status > 3)
                {
                    return Reply.Error(Codes.NoResultsFound);
                }

                ExpireOverdue();
                var own = Contents.Where(c => c.OwnerId == caller.Id).ToList();
                var first = own.Where(c => c.Status == status && c.Status != 2).Select(c => (object)ContentJson(c)).ToList();
                var second = status != 2
                    ? new List<object>()
                    : own.Where(c => c.Status == 2).Select(c => (object)new Dictionary<string, object>
                    {
                        ["studio"] = ContentJson(c),
                        ["analytics"] = new Dictionary<string, object>
                        {
                            ["borrowed"] = Str(Sales.Count(x => x.ContentId == c.Id && !x.Purchase)),
                            ["bought"] = Str(Sales.Count(x => x.ContentId == c.Id && x.Purchase)),
                            ["playedTimes"] = Str(c.PlayedTimes), ["uniqueUsersPlay"] = Str(c.UniqueUsersPlay)
                        }
                    }).ToList();
                return Reply.Ok(new List<object> { first, second });
            }
        }

        public Reply GetContent(string id)
        {
            lock (gate)
            {
                ExpireOverdue();
                var content = Contents.FirstOrDefault(c => Str(c.Id) == id);
                return content == null ? Reply.Error(Codes.NoResultsFound) : Reply.Ok(ContentJson(content));
            }
        }

        public Reply ChangeStatus(Account caller, Form form)
        {
            lock (gate)
            {
                var content = Own(caller, form["id"]);
                if (content == null || !int.TryParse(form["status"], out var status) || status < 0 || status > 3)
                {
                    return Reply.Error(Codes.SongIdInvalid);
                }

                content.Status = status;
                content.Updated = Now;
                if (status == 1)
                {
                    Notify(caller, "\"" + content.SongName + "\" was sent for review.");
                }

                return Reply.Ok();
            }
        }

        /// <summary>Trusted producers and lessons skip the review: the content is approved at once.</summary>
        public Reply ApproveSubmit(Account caller, Form form)
        {
            lock (gate)
            {
                var content = Own(caller, form["id"]);
                if (content == null)
                {
                    return Reply.Error(Codes.SongIdInvalid);
                }

                if (!content.Lesson && !caller.Trusted)
                {
                    return Reply.Error(Codes.ProducerNotAllowed);
                }

                content.Status = 2;
                content.Expiration = null;
                content.Updated = Now;
                Notify(caller, "\"" + content.SongName + "\" was approved.");
                return Reply.Ok();
            }
        }

        /// <summary>Puts an approved content on sale (visible).</summary>
        public Reply Publish(Account caller, Form form)
        {
            lock (gate)
            {
                var content = Own(caller, form["id"]);
                if (content == null || content.Status != 2)
                {
                    return Reply.Error(Codes.SongIdInvalid);
                }

                content.Visible = true;
                content.StageId = content.StageId == 0 ? NewId() : content.StageId;
                return Reply.Ok();
            }
        }

        public Reply Upload(Account caller, Form form)
        {
            lock (gate)
            {
                var content = Own(caller, form["id"]);
                if (content == null)
                {
                    return Reply.Error(Codes.SongIdInvalid);
                }

                try
                {
                    content.File = Convert.FromBase64String(form["file"]);
                }
                catch (FormatException)
                {
                    return Reply.Error(Codes.MissingFile);
                }

                content.Updated = Now;
                return Reply.Ok();
            }
        }

        public byte[] File(string id)
        {
            lock (gate)
            {
                return Contents.FirstOrDefault(c => Str(c.Id) == id)?.File;
            }
        }

        public byte[] Cover(string id)
        {
            lock (gate)
            {
                return Albums.FirstOrDefault(a => Str(a.Id) == id)?.CoverImage;
            }
        }

        /// <summary>What removing the content would do: 70 back to the pool, 71 deleted, 72 not allowed; no code for a lesson.</summary>
        public Reply CheckRemoval(Account caller, string id)
        {
            lock (gate)
            {
                var content = Contents.FirstOrDefault(c => Str(c.Id) == id);
                if (content == null || content.OwnerId != caller.Id || content.StageId > 0 || InAlbum(content))
                {
                    return Reply.Ok(null, Codes.UserCantRemoveSong);
                }

                if (content.Lesson)
                {
                    return Reply.Ok();
                }

                return Reply.Ok(null, content.RequestId != null ? Codes.SongBackInThePool : Codes.SongWillBeDeleted);
            }
        }

        public Reply DeleteContent(Account caller, string id, bool lesson)
        {
            lock (gate)
            {
                var content = Own(caller, id);
                if (content == null || content.Lesson != lesson)
                {
                    return Reply.Error(Codes.SongIdInvalid);
                }

                if (InAlbum(content))
                {
                    return Reply.Error(Codes.LessonHasRelationsWithAnAlbum);
                }

                Contents.Remove(content);
                var request = Requests.FirstOrDefault(r => r.TakenByContent == content.Id);
                if (request != null)
                {
                    request.TakenByContent = null;
                }

                return Reply.Ok();
            }
        }

        // ------------------------------------------------------------------ albums and tracks

        /// <summary>Adds or updates an album; a cover sent (Base64 of the image) is kept and answered as the address it is served at
        /// (under the given server address), and a save that sends none leaves the cover as it is.</summary>
        public Reply SaveAlbum(Account caller, Form form, bool update, string address)
        {
            lock (gate)
            {
                Album album = null;
                if (update)
                {
                    album = Albums.FirstOrDefault(a => Str(a.Id) == form["id"]);
                    if (album == null)
                    {
                        return Reply.Error(Codes.AlbumNotFound);
                    }

                    if (album.OwnerId != caller.Id)
                    {
                        return Reply.Error(Codes.ProducerNotAllowed);
                    }
                }

                if (form["albumName"].Trim().Length == 0) return Reply.Error(Codes.AlbumNameEmpty);
                if (form["genre"].Trim().Length == 0) return Reply.Error(Codes.GenreEmpty);
                var year = form["year"];
                if (year.Length > 0 && (!int.TryParse(year, out var y) || y < 1000 || y > Now.Year + 1)) return Reply.Error(Codes.ThisIsNotAYear);
                var price = form["price"];
                if (price.Length > 0 && (!decimal.TryParse(price, NumberStyles.Number, CultureInfo.InvariantCulture, out var p) || p < 0)) return Reply.Error(Codes.PriceInvalid);
                if (form["copyright"].Length > 200) return Reply.Error(Codes.InvalidCopyright);

                if (album == null)
                {
                    album = new Album { Id = NewId(), OwnerId = caller.Id };
                    Albums.Add(album);
                }

                album.Name = form["albumName"];
                album.Artist = form["artist"];
                album.Language = form["language"];
                album.Description = form["description"];
                album.Year = year;
                if (form["coverURI"].Length > 0)
                {
                    album.CoverImage = Convert.FromBase64String(form["coverURI"]);
                    album.Cover = address + "/covers/" + album.Id + ".jpg";
                }

                album.Genre = form["genre"];
                album.Price = price;
                album.Copyright = form["copyright"];
                return update ? Reply.Ok() : Reply.Ok(new Dictionary<string, object> { ["id"] = Str(album.Id) });
            }
        }

        public Reply ListAlbums(Account caller)
        {
            lock (gate)
            {
                return Reply.Ok(Albums.Where(a => a.OwnerId == caller.Id).Select(a => (object)new Dictionary<string, object>
                {
                    ["id"] = Str(a.Id), ["albumName"] = a.Name, ["artist"] = a.Artist, ["language"] = a.Language,
                    ["description"] = a.Description, ["year"] = a.Year, ["coverURI"] = a.Cover, ["genre"] = a.Genre,
                    ["price"] = a.Price, ["idAlbumStage"] = a.StageId == null ? null : Str(a.StageId.Value), ["copyright"] = a.Copyright
                }).ToList());
            }
        }

        public Reply PublishAlbum(Account caller, Form form)
        {
            lock (gate)
            {
                var album = Albums.FirstOrDefault(a => Str(a.Id) == form["id"]);
                if (album == null || album.OwnerId != caller.Id) return Reply.Error(Codes.ProducerNotAllowed);
                if (album.StageId != null) return Reply.Error(Codes.AlbumAlreadyPublished);
                if (album.Tracks.Count == 0) return Reply.Error(Codes.AlbumWithoutTracks);
                if (album.Tracks.Any(t => t.SongId == null)) return Reply.Error(Codes.AlbumMissingSong);
                album.StageId = NewId();
                Notify(caller, "The album \"" + album.Name + "\" was published.");
                return Reply.Ok();
            }
        }

        public Reply DeleteAlbum(Account caller, string id)
        {
            lock (gate)
            {
                var album = Albums.FirstOrDefault(a => Str(a.Id) == id);
                if (album == null || album.OwnerId != caller.Id || album.StageId != null)
                {
                    return Reply.Error(Codes.ProducerNotAllowed);
                }

                Albums.Remove(album);
                return Reply.Ok();
            }
        }

        public Reply AddTracks(Account caller, Form form)
        {
            lock (gate)
            {
                var error = FindAlbum(caller, form, out var album);
                if (error != null) return error;
                if (!int.TryParse(form["numTracks"], out var count) || count < 1) return Reply.Error(Codes.TrackInvalid);
                for (var i = 0; i < count; i++)
                {
                    album.Tracks.Add(new Track { Id = NewId(), Added = Now });
                }

                return Reply.Ok();
            }
        }

        public Reply UpdateTrack(Account caller, Form form)
        {
            lock (gate)
            {
                var error = FindAlbum(caller, form, out var album);
                var index = -1;
                if (error == null) error = FindPosition(album, form["positionOrder"], out index);
                if (error != null) return error;
                var idSong = form["idSong"];
                if (idSong == "0")
                {
                    album.Tracks[index].SongId = null;
                    return Reply.Ok();
                }

                var song = Contents.FirstOrDefault(c => Str(c.Id) == idSong && c.OwnerId == caller.Id);
                if (song == null) return Reply.Error(Codes.SongIdInvalid);
                if (song.Status != 2) return Reply.Error(Codes.UserSaved);
                album.Tracks[index].SongId = song.Id;
                return Reply.Ok();
            }
        }

        public Reply DeleteTrack(Account caller, Form form)
        {
            lock (gate)
            {
                var error = FindAlbum(caller, form, out var album);
                var index = -1;
                if (error == null) error = FindPosition(album, form["positionOrder"], out index);
                if (error != null) return error;
                album.Tracks.RemoveAt(index);
                return Reply.Ok();
            }
        }

        public Reply ReorderTrack(Account caller, Form form)
        {
            lock (gate)
            {
                var error = FindAlbum(caller, form, out var album);
                int from = -1, to = -1;
                if (error == null) error = FindPosition(album, form["positionOrder"], out from);
                if (error == null) error = FindPosition(album, form["newPositionOrder"], out to);
                if (error != null) return error;
                var track = album.Tracks[from];
                album.Tracks.RemoveAt(from);
                album.Tracks.Insert(to, track);
                return Reply.Ok();
            }
        }

        public Reply ListTracks(Account caller, string albumId)
        {
            lock (gate)
            {
                var album = Albums.FirstOrDefault(a => Str(a.Id) == albumId);
                if (album == null) return Reply.Error(Codes.AlbumNotFound);
                return Reply.Ok(album.Tracks.Select((t, i) => (object)new Dictionary<string, object>
                {
                    ["id"] = Str(t.Id), ["idAlbum"] = Str(album.Id), ["idSong"] = t.SongId == null ? null : Str(t.SongId.Value),
                    ["datAdded"] = t.Added.ToString(DateFormat, CultureInfo.InvariantCulture), ["positionOrder"] = Str(i + 1)
                }).ToList());
            }
        }

        private Reply FindAlbum(Account caller, Form form, out Album album)
        {
            album = null;
            var id = form["idAlbum"];
            if (id.Length == 0) return Reply.Error(Codes.AlbumIdEmpty);
            if (!int.TryParse(id, out _)) return Reply.Error(Codes.AlbumIdInvalid);
            album = Albums.FirstOrDefault(a => Str(a.Id) == id);
            if (album == null) return Reply.Error(Codes.AlbumNotFound);
            if (album.OwnerId != caller.Id) return Reply.Error(Codes.ProducerNotAllowed);
            return null;
        }

        private static Reply FindPosition(Album album, string position, out int index)
        {
            index = -1;
            if (string.IsNullOrEmpty(position)) return Reply.Error(Codes.PositionOrderEmpty);
            if (!int.TryParse(position, out var order) || order < 1) return Reply.Error(Codes.PositionOrderInvalid);
            if (order > album.Tracks.Count) return Reply.Error(Codes.PositionGreaterThanMax);
            index = order - 1;
            return null;
        }

        // ------------------------------------------------------------------ teachers' classes

        private static readonly string[] NodeTypes = { "Class", "Module", "Topic", "Lesson" };

        /// <summary>The caller's classes, each with its modules, topics and lessons under "childList".</summary>
        public Reply ListClasses(Account caller)
        {
            lock (gate)
            {
                if (!caller.Teacher) return Reply.Error(Codes.ProducerNotAllowed);
                return Reply.Ok(ClassNodes.Where(n => n.OwnerId == caller.Id && n.ParentId == 0).Select(n => (object)NodeJson(n)).ToList());
            }
        }

        /// <summary>A new node under parentId (a class has none); answers its id.</summary>
        public Reply AddClassNode(Account caller, Form form)
        {
            lock (gate)
            {
                if (!caller.Teacher) return Reply.Error(Codes.ProducerNotAllowed);
                var level = Array.IndexOf(NodeTypes, form["nodeType"]);
                if (level < 0) return Reply.Error(Codes.NoResultsFound);
                var parentId = 0;
                if (level > 0)
                {
                    var parent = ClassNodes.FirstOrDefault(n => Str(n.Id) == form["parentId"] && n.OwnerId == caller.Id);
                    if (parent == null || parent.NodeType != NodeTypes[level - 1]) return Reply.Error(Codes.NoResultsFound);
                    parentId = parent.Id;
                }

                var node = new ClassNode { Id = NewId(), OwnerId = caller.Id, ParentId = parentId, NodeType = NodeTypes[level] };
                var error = ReadNode(node, form);
                if (error != null) return error;
                ClassNodes.Add(node);
                return Reply.Ok(new Dictionary<string, object> { ["id"] = Str(node.Id) });
            }
        }

        public Reply UpdateClassNode(Account caller, Form form)
        {
            lock (gate)
            {
                var node = ClassNodes.FirstOrDefault(n => Str(n.Id) == form["id"] && n.OwnerId == caller.Id);
                if (node == null) return Reply.Error(Codes.NoResultsFound);
                return ReadNode(node, form) ?? Reply.Ok();
            }
        }

        /// <summary>Removes the node and everything under it.</summary>
        public Reply DeleteClassNode(Account caller, Form form)
        {
            lock (gate)
            {
                var node = ClassNodes.FirstOrDefault(n => Str(n.Id) == form["id"] && n.OwnerId == caller.Id);
                if (node == null) return Reply.Error(Codes.NoResultsFound);
                var removed = new List<ClassNode> { node };
                for (var i = 0; i < removed.Count; i++) removed.AddRange(ClassNodes.Where(n => n.ParentId == removed[i].Id));
                ClassNodes.RemoveAll(removed.Contains);
                return Reply.Ok();
            }
        }

        private Reply ReadNode(ClassNode node, Form form)
        {
            if (!int.TryParse(form["num_order"], out var order) || !int.TryParse(form["difficulty"], out var difficulty))
            {
                return Reply.Error(Codes.PositionOrderInvalid);
            }

            var songId = 0;
            if (node.NodeType == "Lesson" && form["song_id"].Length > 0 && !int.TryParse(form["song_id"], out songId))
            {
                return Reply.Error(Codes.SongIdInvalid);
            }

            node.Title = form["title"];
            node.Description = form["description"];
            node.VideoURL = form["videoURL"];
            node.NumOrder = order;
            node.Difficulty = difficulty;
            node.PreRequiredId = form["preRequiredId"];
            node.Active = form["flg_active"] == "1";
            if (node.NodeType == "Class")
            {
                node.Public = form["flg_public"] == "1";
                node.Cover = form["cover_img"];
            }

            node.SongId = songId;
            return null;
        }

        private Dictionary<string, object> NodeJson(ClassNode n)
        {
            var json = new Dictionary<string, object>
            {
                ["id"] = Str(n.Id), ["title"] = n.Title, ["description"] = n.Description, ["num_order"] = Str(n.NumOrder),
                ["videoURL"] = n.VideoURL, ["flg_active"] = n.Active ? "1" : "0", ["difficulty"] = Str(n.Difficulty),
                ["preRequiredId"] = n.PreRequiredId,
                ["childList"] = ClassNodes.Where(c => c.ParentId == n.Id).Select(c => (object)NodeJson(c)).ToList()
            };
            if (n.NodeType == "Class")
            {
                json["flg_public"] = n.Public ? "1" : "0";
                json["cover_img"] = n.Cover;
            }

            if (n.NodeType == "Lesson") json["song_id"] = Str(n.SongId);
            return json;
        }

        // ------------------------------------------------------------------ notifications, terms, help, stats

        /// <summary>read_flag -1 (or empty) = all, 0 = unread, 1 = read; dates bound dat_added when given; 20 a page.</summary>
        public Reply ListNotifications(Account caller, string email, Form form)
        {
            lock (gate)
            {
                if (!Same(caller.Email, email)) return Reply.Error(Codes.InvalidProducer);
                var flag = form["read_flag"];
                DateTime.TryParse(form["dat_start"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var start);
                var end = DateTime.TryParse(form["dat_end"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var e) ? e : DateTime.MaxValue;
                int.TryParse(form["page"], out var page);
                var list = Notifications
                    .Where(n => n.UserId == caller.Id)
                    .Where(n => flag == "0" ? !n.Read : flag == "1" ? n.Read : true)
                    .Where(n => n.Added >= start && n.Added <= end)
                    .OrderByDescending(n => n.Added).ThenByDescending(n => n.Id)
                    .Skip(page * 20).Take(20)
                    .Select(n => (object)new Dictionary<string, object>
                    {
                        ["id"] = Str(n.Id), ["message"] = n.Message, ["read_flag"] = n.Read ? "1" : "0",
                        ["dat_added"] = n.Added.ToString(DateFormat, CultureInfo.InvariantCulture),
                        ["dat_delivery"] = n.Added.ToString(DateFormat, CultureInfo.InvariantCulture)
                    })
                    .ToList();
                return Reply.Ok(new Dictionary<string, object> { ["results"] = list.Count == 0 ? (object)false : list });
            }
        }

        public Reply ReadNotification(Account caller, Form form)
        {
            lock (gate)
            {
                var notification = Notifications.FirstOrDefault(n => n.UserId == caller.Id && Str(n.Id) == form["id"]);
                if (notification == null) return Reply.Error(Codes.NoResultsFound);
                notification.Read = true;
                return Reply.Ok();
            }
        }

        public Reply Terms()
        {
            lock (gate)
            {
                return Reply.Ok(new Dictionary<string, object>
                {
                    ["Pages"] = TermsPages.Select(p => (object)new Dictionary<string, object> { ["Content"] = p }).ToList()
                });
            }
        }

        public Reply Help()
        {
            lock (gate)
            {
                return Reply.Ok(new Dictionary<string, object>
                {
                    ["questions"] = HelpQuestions.Select(q => (object)new Dictionary<string, object> { ["question"] = q.Key, ["answer"] = q.Value }).ToList()
                });
            }
        }

        /// <summary>Sales per month from the approved contents' purchases (0.50 each) and borrows (0.05 each), and the payments of the months before this one.</summary>
        public Reply Stats(Account caller, string email)
        {
            lock (gate)
            {
                if (!Same(caller.Email, email)) return Reply.Error(Codes.InvalidProducer);
                var own = Contents.Where(c => c.OwnerId == caller.Id && c.Status == 2).Select(c => c.Id).ToHashSet();
                var months = Sales.Where(x => own.Contains(x.ContentId)).GroupBy(x => new DateTime(x.When.Year, x.When.Month, 1)).OrderBy(g => g.Key)
                    .Select(g => (Start: g.Key, Demos: g.Count(x => !x.Purchase), Purchases: g.Count(x => x.Purchase)))
                    .Select(m => (m.Start, m.Demos, m.Purchases, Money: m.Demos * 0.05 + m.Purchases * 0.50)).ToList();
                var sales = months.Select(m => (object)new Dictionary<string, object>
                {
                    ["year"] = m.Start.Year, ["month"] = m.Start.Month, ["demos"] = m.Demos, ["purchases"] = m.Purchases, ["money"] = m.Money
                }).ToList();

                // Each month's sales are paid at its end: one payment for every month of sales before this one.
                var payments = months.Where(m => m.Start.AddMonths(1) <= Now).Select(m => (object)new Dictionary<string, object>
                {
                    ["money"] = m.Money,
                    ["date"] = m.Start.AddMonths(1).AddSeconds(-1).ToString(DateFormat, CultureInfo.InvariantCulture)
                }).ToList();
                return Reply.Ok(new Dictionary<string, object> { ["Sales"] = sales, ["Payments"] = payments });
            }
        }

        public Reply NamedList(List<string> list, string field)
        {
            lock (gate)
            {
                return Reply.Ok(list.Select(v => (object)new Dictionary<string, object> { [field] = v }).ToList());
            }
        }

        // ------------------------------------------------------------------ helpers

        private int WorkingCount(Account account) => Contents.Count(c => c.OwnerId == account.Id && c.Status == 0);

        private bool InAlbum(ContentItem content) => Albums.Any(a => a.Tracks.Any(t => t.SongId == content.Id));

        private ContentItem Own(Account caller, string id) => Contents.FirstOrDefault(c => Str(c.Id) == id && c.OwnerId == caller.Id);

        /// <summary>Working contents whose time ran out become Expired.</summary>
        private void ExpireOverdue()
        {
            foreach (var content in Contents.Where(c => c.Status == 0 && c.Expiration != null && c.Expiration < Now))
            {
                content.Status = 3;
            }
        }

        private Dictionary<string, object> UserJson(Account a) => new Dictionary<string, object>
        {
            ["id"] = Str(a.Id), ["email"] = a.Email, ["firstName"] = a.FirstName, ["testUser"] = a.TestUser ? "1" : "0",
            ["personalToken"] = a.Token, ["flg_teacher"] = a.Teacher ? "1" : "0", ["flg_trust"] = a.Trusted ? "1" : "0",
            ["background"] = a.Background ?? "", ["externalLink"] = a.ExternalLink
        };

        private Dictionary<string, object> ContentJson(ContentItem c) => new Dictionary<string, object>
        {
            ["id"] = Str(c.Id), ["songName"] = c.SongName, ["songArtist"] = c.SongArtist, ["musicDirector"] = c.MusicDirector,
            ["lyricist"] = c.Lyricist, ["language"] = c.Language, ["movieName"] = c.MovieName, ["visible"] = c.Visible ? "1" : "0",
            ["flg_lesson"] = c.Lesson ? "1" : "0", ["flg_active"] = "1", ["status"] = Str(c.Status),
            ["dorderia_file"] = c.File == null ? null : "../files/" + c.Id + ".mnk",
            ["dat_updated"] = c.Updated.ToString(DateFormat, CultureInfo.InvariantCulture),
            ["dat_expiration"] = c.Expiration?.ToString(DateFormat, CultureInfo.InvariantCulture),
            ["songStage_id"] = c.StageId > 0 ? Str(c.StageId) : null
        };

        private static string Str(int value) => value.ToString(CultureInfo.InvariantCulture);

        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        private static bool IsEmail(string email) => Regex.IsMatch(email ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public string Serialize(Reply reply)
        {
            var body = new Dictionary<string, object>
            {
                ["response"] = new Dictionary<string, object>
                {
                    ["type"] = reply.Success ? "success" : "error",
                    ["data"] = reply.Data,
                    ["codes"] = reply.Codes,
                    ["dateTime"] = Now.ToString(DateFormat, CultureInfo.InvariantCulture)
                }
            };
            return JsonSerializer.Serialize(body);
        }
    }
}
