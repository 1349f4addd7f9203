using System;
using System.Collections.Generic;
using System.Globalization;
using BestHTTP;
using LitJson;
using UnityEngine;

namespace Component_Commerce
{
    /// <summary>
    /// Requests to the studio's server, signed with WebAuthentication's headers. The server answers
    /// {"response":{"type":"success"|"error", "data":..., "codes":[int, ...], "dateTime":"yyyy-MM-dd HH:mm:ss"}};
    /// the data is handed on as JSON text, under {"parent": data} when a parent name is given.
    /// Callbacks run where BestHTTP delivers them (the main thread).
    /// </summary>
    public static class WebRequest
    {
        /// <summary>What came with the answer besides the result.</summary>
        public class RequestData
        {
            /// <summary>The answer's data as JSON, wrapped in the parent name when one was given.</summary>
            public string jsonData;
            /// <summary>True when the data is a JSON object or array.</summary>
            public bool isModelData;
            /// <summary>The server's time when it answered.</summary>
            public string dateTime;
        }

        public class WebRequestResult<T>
        {
            public bool Success;
            /// <summary>The server's result codes; a failure always carries at least one.</summary>
            public WebResults.WebResponseType[] WebResponseListType = new WebResults.WebResponseType[0];
            public T Data;
            public RequestData RequestData = new RequestData();
        }

        /// <summary>Sends the fields (name, value pairs; a value that is no string goes as JSON); Data is a new Model.</summary>
        public static void Send(HTTPMethods method, string url, object[] fields, string parent, Action<WebRequestResult<Model>> callback)
        {
            Request(method, url, fields, ScriptableObject.CreateInstance<Model>(), parent, false, callback);
        }

        /// <summary>POSTs the fields; Data is a new Model.</summary>
        public static void Send(string url, string[] fields, string parent, Action<WebRequestResult<Model>> callback)
        {
            Send(HTTPMethods.Post, url, fields, parent, callback);
        }

        /// <summary>Data is the given model; without a parent name, the answer's data is written over it.</summary>
        public static void Overwrite<T>(HTTPMethods method, string url, string[] fields, T model, string parent, Action<WebRequestResult<T>> callback)
        {
            Request(method, url, fields, model, parent, true, callback);
        }

        /// <summary>Data is a new T; without a parent name, the answer's data is written over it.</summary>
        public static void Create<T>(HTTPMethods method, string url, string[] fields, string parent, Action<WebRequestResult<T>> callback)
        {
            T model = typeof(ScriptableObject).IsAssignableFrom(typeof(T))
                ? (T)(object)ScriptableObject.CreateInstance(typeof(T))
                : Activator.CreateInstance<T>();
            Request(method, url, fields, model, parent, true, callback);
        }

        /// <summary>The answer's bytes as they are (files, images); false when none came or the status is no success.</summary>
        public static void GetRawData(HTTPMethods method, string url, string[] fields, Action<bool, byte[]> callback)
        {
            var request = new HTTPRequest(new Uri(url), method, (finishedRequest, response) =>
            {
                if (response != null && response.IsSuccess)
                {
                    callback?.Invoke(true, response.Data);
                }
                else
                {
                    callback?.Invoke(false, null);
                }
            });
            Prepare(request, fields);
            request.Send();
        }

        private static void Request<T>(HTTPMethods method, string url, object[] fields, T model, string parent, bool overwrite,
            Action<WebRequestResult<T>> callback)
        {
            var request = new HTTPRequest(new Uri(url), method, (finishedRequest, response) =>
            {
                var result = new WebRequestResult<T> { Data = model };
                if (response == null)
                {
                    Debug.LogWarning("Network error: " + url);
                    result.WebResponseListType = new[] { WebResults.WebResponseType.NETWORK_PROBLEM };
                }
                else if (!ReadAnswer(response.DataAsText, parent, result))
                {
                    Debug.LogWarning("Unreadable answer from " + url);
                    result.Success = false;
                    result.WebResponseListType = new[] { WebResults.WebResponseType.PARSE_ERROR };
                }
                else if (result.Success && overwrite && parent == null && result.RequestData.isModelData && model != null)
                {
                    JsonUtility.FromJsonOverwrite(result.RequestData.jsonData, model);
                }

                callback?.Invoke(result);
            });
            Prepare(request, fields);
            request.Send();
        }

        private static bool ReadAnswer<T>(string text, string parent, WebRequestResult<T> result)
        {
            JsonData root;
            try
            {
                root = JsonMapper.ToObject(text);
                if (!root.IsObject || !root.Keys.Contains("response"))
                {
                    return false;
                }

                root = root["response"];
                if (!root.IsObject || !root.Keys.Contains("type"))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            result.Success = (string)root["type"] == "success";

            var codes = new List<WebResults.WebResponseType>();
            if (root.Keys.Contains("codes") && root["codes"] != null && root["codes"].IsArray)
            {
                foreach (JsonData code in root["codes"])
                {
                    codes.Add((WebResults.WebResponseType)int.Parse(code.ToString(), CultureInfo.InvariantCulture));
                }
            }

            if (!result.Success && codes.Count == 0)
            {
                codes.Add(WebResults.WebResponseType.NETWORK_PROBLEM);
            }

            result.WebResponseListType = codes.ToArray();

            result.RequestData.dateTime = root.Keys.Contains("dateTime") && root["dateTime"] != null
                ? root["dateTime"].ToString()
                : DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            var data = root.Keys.Contains("data") ? root["data"] : null;
            result.RequestData.isModelData = data != null && (data.IsObject || data.IsArray);
            var json = data == null ? "null" : data.ToJson();
            result.RequestData.jsonData = string.IsNullOrEmpty(parent) ? json : "{\"" + parent + "\":" + json + "}";
            return true;
        }

        private static void Prepare(HTTPRequest request, object[] fields)
        {
            foreach (var header in WebAuthentication.GetHeaders())
            {
                request.AddHeader(header.Key, header.Value);
            }

            if (fields == null)
            {
                return;
            }

            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                var value = fields[i + 1];
                request.AddField(fields[i].ToString(), value == null ? string.Empty : value as string ?? JsonMapper.ToJson(value));
            }
        }
    }
}
