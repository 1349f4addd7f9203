using System;
using System.Collections.Generic;
using BestHTTP;
using Component_Commerce;
using LitJson;
using UnityEngine;

namespace Studio
{
    /// <inheritdoc />
    public static class WebRequest
    {
        /// <summary>
        /// Base method to Request a value to the web.
        /// </summary>
        /// <param name="url">Request url.</param>
        /// <param name="jsonParentName">Parent name of the JSON to be parsed.</param>
        /// <param name="callback">callback containing the status of the request + the data that was requested</param>
        /// <param name="method">HTTP request method.</param>
        public static void Request(string url, string jsonParentName, Action<bool, string> callback, HTTPMethods method = HTTPMethods.Post)
        {
            var request = new HTTPRequest(new Uri(url), method, (finishedRequest, response) =>
            {
                if (response is object)
                {
                    try
                    {
                        var root = JsonMapper.ToObject(response.DataAsText);
                        // The body must be an object with a "response" member holding "type" and
                        // "data"; any other shape throws into the catch below.
                        root = root["response"];
                        var rootType = (string)root["type"];

                        // The request was sucessful
                        if (rootType == "success")
                        {
                            // extract the interesting jsonData, does not contain the response permission pieces of info
                            var jsonData = ExtractJsOnResponse(root, jsonParentName);

                            callback(true, jsonData);
                        }
                        else if (rootType == "error")
                        {
                            // An "error" reply passes null as the data, unlike the other failure
                            // paths, which pass a message.
                            callback(false, null);
                        }
                        else
                        {
                            // An unknown type returns the raw data as JSON for the caller to log.
                            string str = root["data"].ToJson();
                            callback(false, str);
                        }
                    }
                    catch (Exception exception)
                    {
                        Debug.LogWarning("Parse error:" + exception);
                        callback(false, exception.ToString());
                        // The callback has already reported the failure; the exception is rethrown
                        // after it.
                        throw;
                    }
                }
                else
                {
                    Debug.LogWarning("Network Error");
                    callback(false, "Network Error");
                }
            });

            // Headers are built when the request is made, so each request carries a fresh
            // timestamp.
            var headers = WebAuthentication.GetHeaders();
            if(headers is object) 
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }
            }

            request.Send();
        }
        
        private static string ExtractJsOnResponse(JsonData root, string jsonParentName)
        {
            string jsonData = root["data"].ToJson();
                           
            if (string.IsNullOrEmpty(jsonData))
            {
                jsonData = "{}";
            }
            // With no parent name, an empty array becomes an empty object.
            if (jsonData == "[]" && String.IsNullOrEmpty(jsonParentName))
            {
                // empty array
                jsonData = "{}";
            }
                            
            // if we're not trying to parse an array
            if (!string.IsNullOrEmpty(jsonParentName))
            {
                // add the parent name and enclose within brackets
                jsonData = "{\"" + jsonParentName + "\":" + jsonData + "}";
            }

            return jsonData;
        }
    }
}
