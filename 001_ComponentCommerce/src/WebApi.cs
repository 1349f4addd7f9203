using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;
using BestHTTP;
using LitJson;

namespace Component_Commerce
{
    public static class WebApi
    {
        /// <summary>Api call to mark a published album as such</summary>
        /// <param name="albumId">The id of the album</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void AlbumPublish(string albumId, Action<WebResults.AlbumPublish> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.PublishAlbums, new string[] { "id", albumId },null,
                result =>
                {
                    if (result.Success)
                    {
                        callback?.Invoke(WebResults.AlbumPublish.Success);
                    }
                    else
                    {
                        // Failures are mapped from the first response type only, which assumes the
                        // list is non-empty.
                        WebResults.AlbumPublishCallback(callback, result.WebResponseListType[0]);
                    }
                });
        }

        /// <summary>Api call to add an album to the database</summary>
        /// <param name="parameters">parameters required for adding an album</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void AlbumAdd(string[] parameters, Action<string, WebResults.AlbumAdd> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.Albums, parameters, null, result =>
            {
                if (result.Success)
                {
                    // The new id is taken by deleting every non-digit from the whole response
                    // text, so a body such as {"id":"42"} gives "42". Any other digits in the body
                    // would be joined onto the id.
                    string id = Regex.Replace(result.RequestData.jsonData.ToString(), "[^0-9]", "");
                    callback?.Invoke(id, WebResults.AlbumAdd.Success);
                }
                else
                {
                    WebResults.AlbumAddCallback(callback, result.WebResponseListType[0]);
                }
            });
        }

        /// <summary>Api call to update an album in the database</summary>
        /// <param name="parameters">parameters required for updating an album</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void AlbumUpdate(string[] parameters, Action<string, WebResults.AlbumAdd> callback)
        {
            WebRequest.Send(HTTPMethods.Put, WebUrls.Albums, parameters, null, result =>
            {
                if (result.Success)
                {

                    // The parameters are flat key/value pairs and the value at index 1 is reported
                    // back as the album id. Callers must therefore put the id pair first.
                    callback?.Invoke(parameters[1], WebResults.AlbumAdd.Success);
                }
                else
                {
                    WebResults.AlbumAddCallback(callback, result.WebResponseListType[0]);
                }
            });
        }

        /// <summary>Api call to get the list of all the albums in the database</summary>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void AlbumGetAll(Action<bool, List<Collection>> callback)
        {
            string jsonParentName = "collection";
            List<Collection> collectionContent = new List<Collection>();
            WebRequest.Overwrite(HTTPMethods.Get, WebUrls.Albums, null, collectionContent, jsonParentName,
                result =>
                {
                    if (result.Success)
                    {
                        JsonExtractForCollectionsData(jsonParentName, result);
                        // The local list is never null here, so the flag is true whenever the
                        // request succeeds.
                        callback.Invoke(collectionContent != null, collectionContent);
                    }
                    else
                    {
                        callback.Invoke(false, null);
                    }
                });
        }

        /// <summary>Api call to get the info of a specific album</summary>
        /// <param name="id">the album id requested</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void AlbumGet(int id, Action<bool, Collection> callback)
        {
            string jsonParentName = "collection";
            Collection collectionContent = new Collection();
            WebRequest.Overwrite(HTTPMethods.Get, string.Format(WebUrls.AlbumsGet, id), null, collectionContent, jsonParentName,
                result =>
                {
                    if (result.Success)
                    {
                        // The local object is never null here, so success is reported whenever the
                        // request succeeds.
                        callback?.Invoke(collectionContent != null, collectionContent);
                    }
                    else
                    {
                        callback?.Invoke(false, null);
                    }
                });
        }

        /// <summary>Api call to remove an album from the database</summary>
        /// <param name="id">the album id to be removed</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void AlbumDelete(string id, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Delete, string.Format(WebUrls.AlbumsDelete, id),null,
                null, result => callback?.Invoke(result.Success));
        }

        /// <summary>Api call to add a track in the album</summary>
        /// <param name="parameters">parameters required for adding a track in the album</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TrackAdd(string[] parameters, Action<WebResults.TrackResult> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.Tracks, parameters, null, result =>
            {
                if(result.Success)
                {
                    callback?.Invoke(WebResults.TrackResult.Success);
                }
                else
                {
                    // Any failure here is reported as a network problem, whatever the server
                    // actually returned.
                    WebResults.TrackErrorManagementCallback(callback, WebResults.WebResponseType.NETWORK_PROBLEM);
                }
            });
        }

        /// <summary>Api call to update a track in the album</summary>
        /// <param name="parameters">parameters required for updating a track in the album</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TrackUpdate(string[] parameters, Action<WebResults.TrackResult> callback)
        {
            WebRequest.Send(HTTPMethods.Put, WebUrls.Tracks, parameters, null, result =>
            {
                if (result.Success)
                {
                    callback?.Invoke(WebResults.TrackResult.Success);
                }
                else
                {
                    WebResults.TrackErrorManagementCallback(callback, result.WebResponseListType[0]);
                }
            });
        }

        /// <summary>Api call to remove a track in the album</summary>
        /// <param name="albumId">track album id</param>
        /// <param name="trackOrder">track order in the album</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TrackDelete(string albumId, string trackOrder, Action<bool> callback)
        {
            // A track is identified by its album and position, not by a track id.
            string[] parameter = { "idAlbum", albumId, "positionOrder", trackOrder };
            WebRequest.Send(HTTPMethods.Delete, WebUrls.Tracks, parameter, null, result =>
            {
                callback.Invoke(result.Success);
            });
        }

        /// <summary>Api call to order tracks</summary>
        /// <param name="albumId">track album id</param>
        /// <param name="trackIndexFrom">track index to change</param>
        /// <param name="trackIndexTo">track index that the track will change</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TrackReorder(string albumId, string trackIndexFrom, string trackIndexTo, Action<WebResults.TrackResult> callback)
        {
            // Both positions are sent as strings, the current one and the target one.
            string[] parameter = { "idAlbum", albumId, "positionOrder", trackIndexFrom, "newPositionOrder", trackIndexTo };
            WebRequest.Send(HTTPMethods.Post, WebUrls.ReorderTracks, parameter, null, result =>
            {
                if(result.Success)
                {
                    callback?.Invoke(WebResults.TrackResult.Success);
                }
                else
                {
                    WebResults.TrackErrorManagementCallback(callback, result.WebResponseListType[0]);
                }
            });
        }

        /// <summary>Api call to get the tracks of an album</summary>
        /// <param name="albumId">the album id requested</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TrackGetAll(string albumId, Action<bool, List<TrackData>> callback)
        {
            string jsonParentName = "track";

            List<TrackData> tracks = new List<TrackData>();

            WebRequest.Overwrite(HTTPMethods.Get, string.Format(WebUrls.TracksGetAll, albumId), null, tracks, jsonParentName,
                result =>
                {
                    if (result.Success)
                    {
                        JsonExtractTrackData(jsonParentName, result);

                        GetContentForTracks(tracks, () =>
                        {
                            callback?.Invoke(tracks != null, tracks);
                        });
                    }
                    else
                    {
                        callback?.Invoke(false, null);
                    }
                });
        }

        // This requests info for each track in tracks
        static void GetContentForTracks(List<TrackData> tracks, Action callback)
        {
            // Only tracks with a song id get a request, and this count is how many responses to
            // wait for before finishing.
            int requestTotal = tracks.Count(t => !string.IsNullOrEmpty(t.IdSong));
            if (requestTotal > 0)
            {
                // Every response counts toward the total, failed ones included, so the callback
                // still fires once even when some lookups fail. Responses may arrive in any order.
                int totalDownloads = 0;
                foreach (var track in tracks)
                {
                    if (!string.IsNullOrEmpty(track.IdSong))
                    {
                        WebApi.ContentGet(track.IdSong, (success, content) =>
                        {
                            totalDownloads++;
                            if (success)
                            {
                                // When a lookup fails, the track keeps whatever Song it had
                                // before.
                                track.Song = content;
                            }
                            // Only the last response to arrive reaches the total, so the callback
                            // fires exactly once.
                            if (totalDownloads >= requestTotal)
                            {
                                callback?.Invoke();
                            }
                        });
                    }
                }
            }
            else
            {
                // With no songs to look up, the callback fires straight away, which keeps the
                // completion contract the same for an empty album.
                callback?.Invoke();
            }
        }

        /// <summary>Api call to authenticate a producer login</summary>
        /// <param name="email">producer email</param>
        /// <param name="password">producer password</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void UserAuthenticate(string email, string password, Action<WebResults.UserAuthenticate> callback)
        {
            string jsonParentName = "user";

            WebRequest.Send(WebUrls.ProducersAuthenticatePost, new string[] { "email", email, "password", password }, 
                jsonParentName, result =>
            {
                if(result.Success)
                {
                    JsonExtractForUserData(jsonParentName, result, callback);
                }
                else
                {
                    WebResults.UserAuthenticateCallback(callback, result.WebResponseListType[0]);
                }
            });
        }


        /// <summary>Api call to remove a user</summary>
        /// <param name="id">user id</param>
        /// <param name="password">user password</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void UserDelete(string id, string password, Action<WebResults.UserDelete> callback)
        {
            WebRequest.Send(HTTPMethods.Delete, string.Format(WebUrls.ProducersDelete, id), new string[] { "password", password }, null, result =>
            {
                if(result.Success)
                {
                    callback?.Invoke(WebResults.UserDelete.Success);
                }
                else
                {
                    WebResults.UserDeleteCallback(callback, result.WebResponseListType[0]);
                }
            });
        }

        /// <summary>Api call to change user password</summary>
        /// <param name="email">user email</param>
        /// <param name="currentPassword">user current password</param>
        /// <param name="newPassword">user new password</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void UserPasswordChange(string email, string currentPassword, string newPassword, Action<WebResults.UserPasswordChange> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.ProducersPasswordChangePost, new string[] { "email", email, "password", currentPassword, "newPwd", newPassword },null,
                result =>
                {
                    if (result.Success)
                    {
                        callback?.Invoke(WebResults.UserPasswordChange.Success);
                    }
                    else
                    {
                        WebResults.UserPasswordCallback(callback, result.WebResponseListType[0]);
                    }
                });
        }

        /// <summary>Api call to forgot user password</summary>
        /// <param name="email">user email</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void UserPasswordForgot(string email, Action<WebResults.UserPasswordForgot> callback)
        {
            // The email is both placed in the URL and sent as a form parameter.
            WebRequest.Send(HTTPMethods.Post, string.Format(WebUrls.ProducersPasswordForgotGet, email), new string[] { "email", email }, null, result =>
            {
                if(result.Success)
                {
                    callback?.Invoke(WebResults.UserPasswordForgot.Success);
                }
                else
                {
                    WebResults.UserForgotPasswordCallback(callback, result.WebResponseListType[0]);
                }
            });
        }

        /// <summary>Api call to get the received user info</summary>
        /// <param name="email">user email</param>
        /// <param name="model">model that receives the user info</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void UsersGet(string email, Model model, Action<bool> callback)
        {
            string jsonParentName = "user";
            WebRequest.Overwrite(HTTPMethods.Get, string.Format(WebUrls.UsersGet, email), null, model, jsonParentName, result =>
            {
                if (result.Success)
                {
                    JsonExtractForUserData(jsonParentName, result, null, callback);
                }
                else
                {
                    callback?.Invoke(false);
                }
            });
        }

        /// <summary>Api call to save background and external link into producer's info</summary>
        /// <param name="background">user's background</param>
        /// <param name="externalLink">user's external link</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void SaveUser(string background, string externalLink, Action<bool> callback)
        {
            string[] parameter = { "externalLink", externalLink, "background", background };

            WebRequest.Send(HTTPMethods.Put,WebUrls.SaveUser, parameter, null, result =>
            {
                callback?.Invoke(result.Success);
            });
        }

        static void JsonExtractForUserData(string jsonParentName, WebRequest.WebRequestResult<Model> result,
            Action<WebResults.UserAuthenticate> UserAuthenticateCallback = null,
            Action<bool> userGetCallback = null)
        {
            // When the response is not model data, neither callback is invoked.
            if (result.RequestData.isModelData)
            {
                JsonData jsonData = (JsonMapper.ToObject(result.RequestData.jsonData));
                if (jsonData.Keys.Contains(jsonParentName))
                {
                    jsonData = jsonData[jsonParentName];

                    result.Data.User.id = (string)jsonData["id"];
                    result.Data.User.email = (string)jsonData["email"];
                    result.Data.User.firstName = (string)jsonData["firstName"];
                    // int.Parse throws if this field is missing or not numeric, and the flag
                    // fields below behave the same way.
                    result.Data.User.testUser = int.Parse((string)jsonData["testUser"]);
                    result.Data.User.personalToken = (string)jsonData["personalToken"];
                    // Accepted terms always starts as false after a sign-in or a user fetch,
                    // whatever the server holds.
                    result.Data.User.AcceptedTerms = false;
                    result.Data.User.IsTeacher = int.Parse((string)jsonData["flg_teacher"]) == 1;
                    result.Data.User.IsTrusted = int.Parse((string)jsonData["flg_trust"]) == 1;
                    result.Data.User.background = (string)jsonData["background"];
                    // The external link is optional, and when it is absent any existing value is
                    // left as it was.
                    if (jsonData["externalLink"] != null)
                    {
                        result.Data.User.externalLink = (string)jsonData["externalLink"];
                    }

                    // The token is stored before either callback runs, so requests made from
                    // inside the callbacks already carry it.
                    WebAuthentication.SetPersonalToken(result.Data.User.personalToken);
                    
                    if (userGetCallback != null)
                    {
                        userGetCallback.Invoke(true);
                    }

                    if (UserAuthenticateCallback != null)
                    {
                        UserAuthenticateCallback.Invoke(WebResults.UserAuthenticate.Success);
                    }
                }
                else
                {
                    // A missing user object is reported to sign-in as a parse error and to the
                    // user fetch as false.
                    if (UserAuthenticateCallback != null)
                    {
                        WebResults.UserAuthenticateCallback(UserAuthenticateCallback, WebResults.WebResponseType.PARSE_ERROR);
                    }
                    
                    if (userGetCallback != null)
                    {
                        userGetCallback.Invoke(false);
                    }
                }
            }
        }

        /// <summary>Api call to add a content in the chosen album</summary>
        /// <param name="contentParameters">parameters required for adding a content (minus album and order, those are decided on track add)</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void ContentAdd(string[] contentParameters, Action<string, WebResults.ContentsAdd> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.ContentsAdd, contentParameters, null, (result) =>
             {
                 if (result.Success)
                 {
                     var id = (string)JsonMapper.ToObject(result.RequestData.jsonData)["id"];
                     Debug.Log($"Content Successfully Added {result.RequestData.jsonData} id {id}");

                     callback?.Invoke(id, WebResults.ContentsAdd.Success);
                 }
                 else
                 {
                     WebResults.ContentsAddCallback(code => callback?.Invoke(null, code), result.WebResponseListType[0]);
                 }
             });
        }

        /// <summary>Api call to check whether a specific content can be removed</summary>
        /// <param name="id">the id of the content to be removed</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
         public static void CheckContentRemoval(int id, Action<WebResults.ContentRemoveCheck> callback)
        {
            WebRequest.Send(HTTPMethods.Get, string.Format(WebUrls.CheckContentRemoval, id), null, null, result => 
            {
                // When the server returns no response types, the check reports IsLessonSong.
                // Otherwise the first type is mapped to a removal result.
                if (result.WebResponseListType.Length > 0)
                {
                    WebResults.CheckContentRemovalCallback(callback, result.WebResponseListType[0]);
                }
                else
                {
                    // An empty list of response types is read here as the content being a lesson
                    // song.
                    callback?.Invoke(WebResults.ContentRemoveCheck.IsLessonSong);
                }
             });
        }

        /// <summary>Api call to approve content being published by teacher </summary>
        /// <param name="id">content id</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void ContentPublish(int id, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Put, WebUrls.AprovePublished, new string[] { "id", id.ToString()}, null, result =>
            {
                callback?.Invoke(result.Success);
            });
        }

        /// <summary>Api call to remove content from the chosen album</summary>
        /// <param name="id">the id of the content to be removed</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void ContentsDelete(int id, Action<bool, WebResults.ContentRemove> callback)
        {
            WebRequest.Send(HTTPMethods.Put, WebUrls.ContentsDelete, new string[] { "id", id.ToString() }, null, result =>
            {
                if (result.Success)
                {
                    callback?.Invoke(true, WebResults.ContentRemove.Success);
                }
                else
                {
                    WebResults.ContentRemovalCallback(callback, result.WebResponseListType[0]);
                }
            });
        }

        // lesson

        /// <summary>Api call to remove a lesson</summary>
        /// <param name="id">the contentId of the content to be removed</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void LessonsDelete(int id, Action<bool, WebResults.ContentRemove> callback)
        {
            // The lesson id goes into the path, not into the form parameters.
            WebRequest.Send(HTTPMethods.Post, WebUrls.LessonDelete + "/" + id.ToString(), null, null, result =>
                     {
                         if (result.Success)
                         {
                             callback?.Invoke(true, WebResults.ContentRemove.Success);
                         }
                         else
                         {
                             WebResults.ContentRemovalCallback(callback, result.WebResponseListType[0]);
                         }
                     });
        }

        /// <summary>Api call to get the list of all the content of the chosen album</summary>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void ContentsGet(Action<bool, List<Content>> callback)
        {
            string jsonParentName = "contents";
            int totalDownloadedStatescount = 0;
            // One request is sent for each ContentState value, using the numbers 0 to count-1.
            // This assumes the enum values are contiguous from zero. For example, five states give
            // five requests.
            int totalStatesCount = Enum.GetNames(typeof(ContentState)).Length;
            // These locals are captured by every response handler and shared across all of the
            // requests.
            bool hadFailure = false;

            List<Content> contents = new List<Content>();

            for (int state = 0; state < totalStatesCount; state++)
            {
                var contentState = state;
                var urlKey =string.Format(WebUrls.ContentsGet, contentState);
                // All requests fill the same contents list, so it ends up holding the entries for
                // every state.
                WebRequest.Overwrite(HTTPMethods.Get, urlKey, null, contents, jsonParentName,
                    result =>
                    {
                        // Failed responses are counted as well, so completion is still reached
                        // when some states fail.
                        totalDownloadedStatescount++;

                        if (result.Success)
                        {
                            JsonExtractForContentsData(jsonParentName, result);
                        }
                        else
                        {
                            hadFailure = true;
                        }

                        // Only the last response to arrive invokes the callback, and success is
                        // reported only when no state failed.
                        if (totalDownloadedStatescount == totalStatesCount && callback != null)
                        {
                            // result.Data is the shared list and holds whatever the successful
                            // states added.
                            callback?.Invoke(!hadFailure, result.Data);
                        }
                    });
            }
        }

        /// <summary>Api call to change state of a content</summary>
        /// <param name="contentId">The content id that the request is related to</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void NotTrustedSubmit(int contentId, Action<bool> callback)
        {
            // Status 1 is sent as a fixed value; ChangeContentStatus is the same call for any
            // state.
            WebRequest.Send(HTTPMethods.Post, WebUrls.ChangeContentStatus,new string[] { "id", contentId.ToString(), "status", 1.ToString() },null,
                result =>
                {
                    callback?.Invoke(result.Success);
                });
        }

        /// <summary>Api call to approve content being published to the catalog</summary>
        /// <param name="contentId">content id</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TrustedSubmit(int contentId, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.AproveSubmit, new string[] { "id", contentId.ToString()}, null, result =>
            {
                callback?.Invoke(result.Success);
            });
        }

        /// <summary>Api call to get the info of a specific content</summary>
        /// <param name="contentId">the content id requested</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void ContentGet(string contentId, Action<bool, Content> callback)
        {
            string jsonParentName = "content";
            Content content = null;

            // The model passed in is null, and the content is built from the raw JSON in the
            // handler instead.
            WebRequest.Overwrite(HTTPMethods.Get, WebUrls.ContentGet + "/" + contentId, null, content, jsonParentName, (result) =>
                {
                    if (result.Success)
                    {
                        JsonData jsonData = (JsonMapper.ToObject(result.RequestData.jsonData));
                        // Only the first element of the response is read, and the requested id is
                        // forced onto it.
                        content = JsonExtractContentData(jsonData[0], result.RequestData.dateTime, contentId);
                        callback?.Invoke(content != null, content);
                    }
                    else
                    {
                        callback?.Invoke(false, null);
                    }
                });
        }

        /// <summary>Api call to change state of a content</summary>
        /// <param name="contentId">The content id that the request is related to</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void ChangeContentStatus(int contentId, ContentState contentState, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.ChangeContentStatus, new string[] { "id", contentId.ToString(), "status", ((int)contentState).ToString() }, null, (result) =>
              {
                  callback?.Invoke(result.Success);
              });
        }

        /// <summary>Api call to upload the dorderia file of a content</summary>
        /// <param name="contentId">The content id that the request is related to</param>
        /// <param name="fileData">The dorderia file converted to an array of bytes</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void ContentsUpload(int contentId, byte[] fileData, Action<bool> callback)
        {
            // The file is sent as Base64 text, which is about 4/3 of the original size. For
            // example, 300 bytes become 400 characters.
            WebRequest.Send(HTTPMethods.Post, WebUrls.ContentsUploadPost,
                new string[] { "id", contentId.ToString(), "file", Org.BouncyCastle.Utilities.Encoders.Base64.ToBase64String(fileData) },null, result => 
                {
                    callback?.Invoke(result.Success);
                });
        }

        static void JsonExtractTrackData(string jsonParentName, WebRequest.WebRequestResult<List<TrackData>> result)
        {
            JsonData jsonData = (JsonMapper.ToObject(result.RequestData.jsonData));
            // When the parent value is not an array, no tracks are added and the list stays empty.
            if (jsonData[jsonParentName].IsArray)
            {
                foreach (JsonData trackJson in jsonData[jsonParentName])
                {
                    result.Data.Add(new TrackData
                    {
                        Id = trackJson["id"].ToString(),
                        IdAlbum = trackJson["idAlbum"].ToString(),
                        IdSong = trackJson["idSong"] != null ? trackJson["idSong"].ToString() : null,
                        DateAdded = trackJson["datAdded"].ToString(),
                        TrackOrder = trackJson["positionOrder"].ToString(),
                        LastUpdated = ""
                    });
                }
            }
        }

        static void JsonExtractForCollectionsData(string jsonParentName, WebRequest.WebRequestResult<List<Collection>> result)
        {
            JsonData jsonData = (JsonMapper.ToObject(result.RequestData.jsonData));
            if (jsonData[jsonParentName].IsArray)
            {
                foreach (JsonData albumJson in jsonData[jsonParentName])
                {
                    result.Data.Add(new Collection
                    {
                        Id = int.Parse(albumJson["id"].ToString()),
                        Name = albumJson["albumName"].ToString(),
                        CollectionArtists = albumJson["artist"].ToString(),
                        Language = albumJson["language"].ToString(),
                        Description = albumJson["description"].ToString(),
                        YearPublished = albumJson["year"].ToString(),
                        AlbumArt = albumJson["coverURI"].ToString(),
                        Genre = albumJson["genre"].ToString(),
                        Price = albumJson["price"].ToString(),
                        IdAlbumStage = albumJson["idAlbumStage"] != null ? albumJson["idAlbumStage"].ToString() : string.Empty,
                        Copyright = albumJson["copyright"].ToString()
                    });
                }
            }
        }

        static void JsonExtractForContentsData(string jsonParentName, WebRequest.WebRequestResult<List<Content>> result)
        {
            JsonData jsonData = (JsonMapper.ToObject(result.RequestData.jsonData));
            // Without the parent key, nothing is added and the list is left as it was.
            if (jsonData.Keys.Contains(jsonParentName))
            {
                // The contents object is expected to hold two arrays. Index 0 holds the producer's
                // own content. Index 1 holds entries with "studio" and "analytics" objects.
                JsonData userJson = jsonData[jsonParentName][0];
                JsonData userprodJson = jsonData[jsonParentName][1];

                if (userJson != null)
                {
                    for (int i = 0; i < userJson.Count; i++)
                    {
                        Content content = JsonExtractContentData(userJson[i], result.RequestData.dateTime);
                        if (content != null)
                        {
                            result.Data.Add(content);
                        }
                    }
                }

                if (userprodJson != null)
                {
                    for (int i = 0; i < userprodJson.Count; i++)
                    {
                        // Each second-array entry keeps its content under "studio" and its counts
                        // under "analytics".
                        Content content = JsonExtractContentData(userprodJson[i]["studio"], result.RequestData.dateTime);
                        if (content != null)
                        {
                            // A missing count becomes an empty string, and int.Parse then throws,
                            // so every analytics field must be present.
                            content.NumberBorrows = int.Parse(GetStringValue(userprodJson[i]["analytics"]["borrowed"]));
                            content.NumberPurchases = int.Parse(GetStringValue(userprodJson[i]["analytics"]["bought"]));
                            content.playedTimes = int.Parse(GetStringValue(userprodJson[i]["analytics"]["playedTimes"]));
                            content.uniqueUsersPlay = int.Parse(GetStringValue(userprodJson[i]["analytics"]["uniqueUsersPlay"]));
                            content.ServerDate = result.RequestData.dateTime;
                            // Entries from the second array are always marked Approved, overriding
                            // their status field.
                            content.State = ContentState.Approved;
                            result.Data.Add(content);
                        }
                    }
                }
            }
        }

        static Content JsonExtractContentData(JsonData contentJson, string dateTime, string id = "", bool isApproved = false)
        {
            
            // Only active content is built. Inactive entries return null, and callers skip them.
            if (int.Parse((string)contentJson["flg_active"]) == 1)
            {
                // A registered factory can supply a subclass of Content. Otherwise a plain Content
                // is used.
                Content content = Commerce.Instance.OnRequestNewContentClass != null ? Commerce.Instance.OnRequestNewContentClass() : new Content();
                
                content.ChangeDate = (string)contentJson["dat_updated"];
                content.Name = GetStringValue(contentJson["songName"]);
                content.artist = GetStringValue(contentJson["songArtist"]);
                // Artist falls back from songArtist to musicDirector, then to lyricist, and
                // finally to "N/A", so it is never left empty.
                if (string.IsNullOrEmpty(content.artist))
                {
                    content.artist = GetStringValue(contentJson["musicDirector"]);
                }

                if (string.IsNullOrEmpty(content.artist))
                {
                    content.artist = GetStringValue(contentJson["lyricist"]);
                }

                if(string.IsNullOrEmpty(content.artist))
                {
                    content.artist = "N/A";
                }

                content.visible = int.Parse((string)contentJson["visible"]) == 1;
                content.IsLesson = int.Parse((string)contentJson["flg_lesson"]) == 1;
                // A non-empty id argument overrides the id in the JSON, because the caller already
                // knows which content it asked for.
                content.Id = string.IsNullOrEmpty(id) ? int.Parse((string)contentJson["id"]) : int.Parse(id);
                // isApproved forces Approved. Otherwise the numeric status is cast straight to
                // ContentState.
                content.State = isApproved ? ContentState.Approved : (ContentState)int.Parse((string)contentJson["status"]);
                content.FileURL = GetStringValue(contentJson["dorderia_file"]);
                content.ServerDate = dateTime;
                // Joining with an empty string turns a missing expiration into an empty string
                // rather than null.
                content.ExpirationDate = contentJson["dat_expiration"] + "";

                // A missing or non-numeric stage id falls back to 0 instead of aborting the whole
                // entry.
                try
                {
                    content.songStage_id = int.Parse((string)contentJson["songStage_id"]);
                }
                catch
                {
                    content.songStage_id = 0;
                }

                // The hook may return a different instance, and that returned object is the one
                // handed back.
                if (Commerce.Instance.OnRequestSetContentData != null)
                {
                    content = Commerce.Instance.OnRequestSetContentData(content, contentJson);
                }

                return content;
            }
            else
            {
                return null;
            }
        }

        /// <summary>Api call to download image from given uri</summary>
        /// <param name="uri">The url for downloading</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void DownloadImage(string uri, Action<bool, Texture2D> callback)
        {
            WebRequest.GetRawData(HTTPMethods.Get, uri, null, (result, data) =>
            {
                if (result)
                {
                    // The 1x1 size is a placeholder, and LoadImage resizes the texture to the
                    // decoded image.
                    var texture = new Texture2D(1, 1);
                    texture.LoadImage(data);

                    callback?.Invoke(true, texture);
                }
                else
                {
                    callback?.Invoke(false, null);
                }
            });
        }

        public static void GetDorderiaFile(string urlFile, Action<bool, byte[]> finishCallback)
        {
            // The file path is relative and is joined onto the base URL.
            WebRequest.GetRawData(HTTPMethods.Get, EnvironmentVariables.URLBase + urlFile, null, (sucess, data) =>
            {
                if (sucess)
                {
                    finishCallback?.Invoke(true, data);
                }
                else
                {
                    finishCallback?.Invoke(false, null);
                }
            });
        }

        /// <summary>Api call to export current selection to producer's Studio</summary>
        /// <param name="registrationData">registration data (user id, content's name and content's id)</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void RegistrationsAdd(RegistrationData registrationData, Action<WebResults.WebResponseType[]> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.RegistrationsAddPost, registrationData.RegistrationDataParamters, null, result => {
                callback?.Invoke(result.WebResponseListType);
            });
        }

        /// <summary>Api call to check if a producer is registered</summary>
        /// <param name="email">Producer's email</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void RegistrationsCheck(string email, Action<WebResults.RegistrationsCheck> callback)
        {
            // The email is both placed in the URL and sent as a form parameter.
            WebRequest.Send(HTTPMethods.Get, string.Format(WebUrls.RegistrationsCheckGet, email), new string[] { "email", email },null, result =>
            {
                if (result.Success)
                {
                    callback?.Invoke(WebResults.RegistrationsCheck.Registered);
                }
                else
                {
                    // The whole list of response types is passed on to work out the registration
                    // state.
                    WebResults.RegistrationsCallback(callback, result.WebResponseListType);
                }
            });
        }

        /// <summary>Api call to accept request</summary>
        /// <param name="email">Buyers mail</param>
        /// <param name="requestId">Id of the selected request</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void RequestsAccept(string email, int requestId, Action<WebResults.RequestsAccept, Content> callback)
        {
            WebRequest.Create<Content>(HTTPMethods.Post, WebUrls.RequestsAcceptPost, new string[] { "email", email, "id", requestId.ToString() }, null, requestAcceptResult =>
            {
                if (requestAcceptResult.Success)
                {
                    // after accept is sucessful, request song
                    string songId = (string)JsonMapper.ToObject(requestAcceptResult.RequestData.jsonData)["id"];
                    ContentGet(songId, (sucess, result) =>
                    {
                        if (sucess)
                        {
                            callback?.Invoke(WebResults.RequestsAccept.Success, result);
                        }
                        else
                        {
                            // A successful accept is still reported as Success when fetching the
                            // song fails, and the content is then null.
                            callback?.Invoke(WebResults.RequestsAccept.Success, null);
                        }
                    });
                }
                else
                {
                    // On failure, the first response type and whatever data the request returned
                    // are passed on.
                    WebResults.RequestsAcceptCallback(callback, requestAcceptResult.Data, requestAcceptResult.WebResponseListType[0]);
                }
            });
        }


        /// <summary>Api call to get a requests list</summary>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void RequestsGet(Action<bool, List<Request>> callback)
        {
            string jsonParentName = "requests";
            List<Request> requests = new List<Request>();
            // Empty language and since_date values are sent with the request.
            WebRequest.Overwrite(HTTPMethods.Post, WebUrls.RequestsGet, new string[] { "language", "", "since_date", ""},
                requests, jsonParentName, result =>
             {
                 if (result.Success)
                 {
                     JsonExtractForRequestsData(jsonParentName, result, callback);
                 }
                 else
                 {
                     callback?.Invoke(false, null);
                 }
             });
        }

        static void JsonExtractForRequestsData(string jsonParentName, WebRequest.WebRequestResult<List<Request>> result, Action<bool, List<Request>> callback)
        {
            JsonData jsonData = (JsonMapper.ToObject(result.RequestData.jsonData));
            if (jsonData.Keys.Contains(jsonParentName))
            {
                jsonData = jsonData[jsonParentName];

                for (int i = 0; i < jsonData.Count; i++)
                {
                    Request request = new Request
                    {
                        Id = int.Parse((string)jsonData[i]["id"]),
                        ContentName = (string)jsonData[i]["songName"],
                        MusicDirector = (string)jsonData[i]["musicDirector"],
                        RequestsCounter = int.Parse((string)jsonData[i]["numberOfRequests"]),
                        RequestDate = DateTime.Parse((string)jsonData[i]["dat_added"])
                    };

                    if (string.IsNullOrEmpty(request.MusicDirector))
                    {
                        request.MusicDirector = (string)jsonData[i]["songArtist"];
                    }

                    if (string.IsNullOrEmpty(request.MusicDirector))
                    {
                        request.MusicDirector = (string)jsonData[i]["lyricist"];
                    }

                    if(string.IsNullOrEmpty(request.MusicDirector))
                    {
                        request.MusicDirector = "N/A";
                    }

                    result.Data.Add(request);
                }

                // Requests with no music director fall back to songArtist, then lyricist, then
                // "N/A".
                callback?.Invoke(true, result.Data);
            }
            else
            {
                callback?.Invoke(false, null);
            }
        }


        /// <summary>Api call to accept terms</summary>
        /// <param name="email">Producers mail</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TermsAccept(string email, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.TermsAcceptPost, new string[] { "email", email }, null, result =>
            {
                callback?.Invoke(result.Success);
            });
        }

        /// <summary>Api call to get terms</summary>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TermsGet(Action<Terms> callback)
        {
            // The Terms asset is created before the request so the response can be written into
            // it.
            Terms terms = ScriptableObject.CreateInstance<Terms>();
            WebRequest.Overwrite(HTTPMethods.Get, WebUrls.TermsGet, null, terms, null,
                result =>
             {
                 callback?.Invoke(result.Success ? result.Data : null);
             });
        }

        /// <summary>Api call to send terms</summary>
        /// <param name="email">Producers mail</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void TermsSend(string email, Action<bool> callback)
        {
            // No request is made, and the callback always reports true at once.
            if (callback != null)
            {
                callback.Invoke(true);
            }
        }


        /// <summary>Api call to get notifications</summary>
        /// <param name="email">Producer's email</param>
        /// <param name="notificationParameters">Notification parameters (read_flag, dat_start, dat_end)</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void NotificationsGet(string email, NotificationParameters notificationParameters, Action<bool, List<NotificationData>> callback)
        {
            string jsonParentName = "notifications";
            List<NotificationData> notifications = new List<NotificationData>();

            // Only page 0 is requested.
            WebRequest.Overwrite(HTTPMethods.Post, string.Format(WebUrls.NotificationsGet, email),
                new string[] { "read_flag", notificationParameters.ReadFlag, "dat_start", notificationParameters.StartDate, "dat_end", notificationParameters.EndDate, "page", "0" },
                notifications, jsonParentName, result =>
            {
                if (result.Success)
                {
                    JsonExtractForNotificationData(jsonParentName, result, callback);
                }
                else
                {
                    callback?.Invoke(false, null);
                }
            });
        }

        /// <summary>Api call to read notifications</summary>
        /// <param name="id">notification's id</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void NotificationsRead(string id, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.NotificationsReadPost, new string[] { "id", id }, null, result =>
            {
                callback?.Invoke(result.Success);
            });
        }

        static void JsonExtractForNotificationData(string jsonParentName, WebRequest.WebRequestResult<List<NotificationData>> result, Action<bool, List<NotificationData>> callback = null)
        {
            JsonData jsonData = (JsonMapper.ToObject(result.RequestData.jsonData));
            if (jsonData.Keys.Contains(jsonParentName))
            {
                // The list sits under the "results" field of the parent object.
                jsonData = jsonData[jsonParentName]["results"];

                bool jsonCheck;
                // The results field may be a plain boolean instead of a list. When it parses as a
                // bool, no notifications are added but the call still succeeds with an empty list.
                if(!bool.TryParse(jsonData.ToString(), out jsonCheck))
                {
                    for (int i = 0; i < jsonData.Count; i++)
                    {
                        result.Data.Add(new NotificationData
                        {
                            Id = (string)jsonData[i]["id"],
                            Message = (string)jsonData[i]["message"],
                            Unread = int.Parse((string)jsonData[i]["read_flag"]) == 0,
                            DateAdded = (string)jsonData[i]["dat_added"],
                            DateDelivery = (string)jsonData[i]["dat_delivery"],
                            CurrentServerTime = result.RequestData.dateTime
                        });
                    }
                }
                
                // Success is reported whenever the parent key exists, even when no notifications
                // were added.
                if (callback != null)
                {
                    callback(true, result.Data);
                }
            }
            else if (callback != null)
            {
                callback(false, null);
            }
        }

        /// <summary>Api call to update analytics</summary>
        /// <param name="email">Producer's mail</param>
        /// <param name="model">The model that will be updated</param>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void StatsGet(string email, Model model, Action<bool> callback)
        {
            WebRequest.Overwrite(HTTPMethods.Get, string.Format(WebUrls.StatsGet, email), null,
                model, null, (result) =>
               {
                    callback?.Invoke(result.Success);
               });
        }

        /// <summary>Api call to get help data</summary>
        /// <param name="callback">The callback function triggered at the end of the operation</param>
        public static void HelpGet(Action<Help> callback)
        {
            // The Help asset is created before the request so the response can be written into it.
            Help help = ScriptableObject.CreateInstance<Help>();
                WebRequest.Overwrite(HTTPMethods.Get, WebUrls.HelpGet, null, help, null, result =>
            {
                if (result.Success)
                {
                    // Sorting requires the question elements to be comparable, and it changes the
                    // order in place on the returned object.
                    Array.Sort(result.Data.questions);
                    callback?.Invoke(result.Data);
                }
                else
                {
                    callback?.Invoke(null);
                }
            });
        }

        /// <summary>Checks the internet connection</summary>
        public static bool VerifyInternetConnection()
        {
            try
            {
                // The DNS lookup blocks the calling thread, and any failure, including a timeout,
                // counts as offline.
                Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string GetStringValue(JsonData userData)
        {
            if (userData != null)
            {
                // The cast throws if the value is not a JSON string, for example a number.
                return (string)userData;
            }

            return string.Empty;
        }

        //Simulates a webrequest no internet connection
        static bool SimulateProblem(Action callback)
        {
            // When network simulation is on, the callback is deferred through the debug helper and
            // true is returned, so the caller skips the real request.
            if (Commerce.Instance.DebugHelper.SimulateNetworkProblem)
            {
                Commerce.Instance.DebugHelper.DebugAsync(callback);
                return true;
            }

            return false;
        }
    }
}
