using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using LitJson;
using UnityEngine;

namespace Studio
{
    /// <inheritdoc />
    public static class WebAPI
    {
        /// <summary>
        /// Each URL is built once from the base address when the class is first used.
        /// </summary>
        private static readonly string GenresGetUrl =  EnvironmentVariables.DalnodexURLBase + "/genres/";
        private static readonly string LanguagesGetUrl =  EnvironmentVariables.DalnodexURLBase + "/languages/listAll";
        private static readonly string TagsGetUrl =  EnvironmentVariables.DalnodexURLBase + "/tags/getAll";
        
        /// <summary>
        /// Gets the all the existing genres on the backend
        /// </summary>
        /// <param name="callback">callback containing the status of the request + the data that was requested</param>
        public static void GenresGet(Action<bool, IEnumerable<string>> callback)
        {
            var jsonParentName = "genres";
            
            // The parent name passed here must match the one given to JsonExtractData, since
            // WebRequest wraps the payload under it.
            WebRequest.Request(GenresGetUrl, jsonParentName, (bool success, string jsonData) =>
            {
                if (success)
                {
                    // The property read from each array element; it differs per endpoint (genre,
                    // language, title).
                    var filedName = "genre";

                    JsonExtractData(jsonParentName, jsonData, filedName, callback);
                }
                else
                {
                    Debug.LogWarning("Error to get Genres: "+ jsonData);
                    // On failure the list is null, so callers must check success before using it.
                    callback(false, null);
                }
            }, HTTPMethods.Get);
        }
        
        /// <summary>
        /// Gets the all the existing Languages on the backend
        /// </summary>
        /// <param name="callback">callback containing the status of the request + the data that was requested</param>
        public static void LanguagesGet(Action<bool, IEnumerable<string>> callback)
        {
            var jsonParentName = "languages";
            
            WebRequest.Request(LanguagesGetUrl, jsonParentName, (bool success, string jsonData) =>
            {
                if (success)
                {
                    var filedName = "language";

                    JsonExtractData(jsonParentName, jsonData, filedName, callback);
                }
                else
                {
                    Debug.LogWarning("Error to get Languages: "+ jsonData);
                    callback(false, null);
                }
            }, HTTPMethods.Get);
        }
        
        /// <summary>
        /// Gets the all the existing Tags on the backend
        /// </summary>
        /// <param name="callback">callback containing the status of the request + the data that was requested</param>
        public static void TagsGet(Action<bool, IEnumerable<string>> callback)
        {
            // Used only as the wrapper key added by WebRequest, so it need not match any field
            // name the server sends.
            var jsonParentName = "tag";
            
            WebRequest.Request(TagsGetUrl, jsonParentName, (bool success, string jsonData) =>
            {
                if (success)
                {
                    var filedName = "title";

                    JsonExtractData(jsonParentName, jsonData, filedName, callback);
                }
                else
                {
                    Debug.LogWarning("Error to get Tags: "+ jsonData);
                    callback(false, null);
                }
            }, HTTPMethods.Get);
        }

        private static void JsonExtractData(string jsonParentName, string jsonData, string field, Action<bool, IEnumerable<string>> callback)
        {
            var genres = new List<string>();
            
            var root = JsonMapper.ToObject(jsonData);
            // A missing wrapper key reports failure with an empty, not null, list.
            if (root.Keys.Contains(jsonParentName))
            {
                root = root[jsonParentName];
                
                for (int i = 0; i < root.Count; i++)
                {
                    // Every element must carry the field; a missing one makes the cast or lookup
                    // throw, and the callback is never called.
                    var genreTitle = (string)root[i][field];
                    genres.Add(genreTitle);
                }

                callback?.Invoke(true, genres);
            }
            else
            {
                callback?.Invoke(false, genres);
            }
        }
    }
}
