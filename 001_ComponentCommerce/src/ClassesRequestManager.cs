/*
 * Talks to the classes endpoint for a teacher's class tree. One call loads the whole tree, and
 * node changes go through a single queue so only one request is in flight at a time.
 * EnqueueRequest starts sending when idle, and each completion reports to the status display and
 * the caller's callback before the next request starts. A network failure seen by TryToCreateNode,
 * TryToUpdateNode or TryToDeleteNode empties the queue and resets the sending flag, which also
 * makes any later completion of the dropped request a no-op.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BestHTTP;
using LitJson;
using UnityEngine;

namespace Component_Commerce
{
    /// <summary>
    /// Sends the class tree's changes to the server one request at a time, in the order they were
    /// queued, and shows each one's progress on the status display. A request that finds no
    /// network empties the queue and raises onLostConnectionError instead of calling back.
    /// </summary>
    public class ClassesRequestManager : MonoBehaviour, IClassesRequestManager
    {
        public event Action onLostConnectionError;

        /// <summary>
        /// Pairs each request with the caller's callback, which may be null. Pairs leave the queue
        /// only when sent or when the connection is lost.
        /// </summary>
        private readonly Queue<KeyValuePair<IRequest, Action<bool>>> requests = new Queue<KeyValuePair<IRequest, Action<bool>>>();
        private IClassesEditorStatusDisplay statusDisplay;
        /// <summary>
        /// True from dequeuing a request until its completion is handled. It is the only thing that
        /// keeps two requests from running at once.
        /// </summary>
        private bool isSending;

        /// <summary>
        /// Counts the request in flight as well as the queued ones, so it stays true until the last
        /// completion.
        /// </summary>
        public bool HasRequests => isSending || requests.Count > 0;

        public void InjectDependencies(ClassesEditorStatusDisplay classesEditorStatusDisplay)
        {
            statusDisplay = classesEditorStatusDisplay;
        }

        public void EnqueueRequest(IRequest request, Action<bool> callback = null)
        {
            requests.Enqueue(new KeyValuePair<IRequest, Action<bool>>(request, callback));
            // While a request is running, the new one waits and that request's completion dequeues
            // it.
            if (!isSending)
            {
                SendNextRequest();
            }
        }

        private void SendNextRequest()
        {
            if (requests.Count == 0)
            {
                return;
            }

            var next = requests.Dequeue();
            isSending = true;
            statusDisplay?.HandleTryingToSaveField();
            next.Key.SendRequest(success =>
            {
                if (!isSending)
                {
                    // The connection was lost meanwhile; the queue is gone.
                    return;
                }

                // Cleared before the callback runs, so a request the callback enqueues starts
                // straight away through EnqueueRequest.
                isSending = false;
                statusDisplay?.HandleFieldResponse(success);
                next.Value?.Invoke(success);
                // If the callback already started a request, starting another here would run two
                // at once.
                if (!isSending)
                {
                    SendNextRequest();
                }
            });
        }

        /// <summary>
        /// The teacher's classes, each with its modules, topics and lessons.
        /// </summary>
        public void TryGetFullTree(Action<bool, List<TreeObject>> callback)
        {
            // A failed load gives false and an empty list, and a response that isn't a JSON array
            // gives true and an empty list. This call skips the queue and the lost-connection
            // handling.
            WebRequest.Send(HTTPMethods.Get, WebUrls.Classes, null, null, result =>
            {
                var classes = new List<TreeObject>();
                if (!result.Success)
                {
                    callback?.Invoke(false, classes);
                    return;
                }

                var jsonData = JsonMapper.ToObject(result.RequestData.jsonData);
                if (jsonData.IsArray)
                {
                    foreach (JsonData classJson in jsonData)
                    {
                        classes.Add(JsonExtractNode(classJson, ClassNodeType.Class));
                    }
                }

                callback?.Invoke(true, classes);
            });
        }

        /// <summary>
        /// Creates the node under its parent; on success the node takes the id the server gave it.
        /// </summary>
        public void TryToCreateNode(TreeObject treeObject, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Post, WebUrls.Classes, NodeParameters(treeObject, false), null, result =>
            {
                if (IsLostConnection(result))
                {
                    return;
                }

                if (result.Success)
                {
                    // The "id" value is read as text whatever its JSON type. On failure the node
                    // keeps its old id.
                    treeObject.id = JsonMapper.ToObject(result.RequestData.jsonData)["id"].ToString();
                }

                callback?.Invoke(result.Success);
            });
        }

        public void TryToUpdateNode(TreeObject treeObject, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Put, WebUrls.Classes, NodeParameters(treeObject, true), null, result =>
            {
                if (IsLostConnection(result))
                {
                    return;
                }

                callback?.Invoke(result.Success);
            });
        }

        /// <summary>
        /// Removes the node and everything under it from the server.
        /// </summary>
        public void TryToDeleteNode(TreeObject treeObject, Action<bool> callback)
        {
            WebRequest.Send(HTTPMethods.Delete, WebUrls.Classes, new object[] { "id", treeObject.id, "nodeType", treeObject.nodeType.ToString() }, null, result =>
            {
                if (IsLostConnection(result))
                {
                    return;
                }

                callback?.Invoke(result.Success);
            });
        }

        private bool IsLostConnection(WebRequest.WebRequestResult<Model> result)
        {
            // Only failures whose response types include NETWORK_PROBLEM count. Other failures go
            // back to the caller as false.
            if (result.Success || Array.IndexOf(result.WebResponseListType, WebResults.WebResponseType.NETWORK_PROBLEM) < 0)
            {
                return false;
            }

            // Queued requests and their callbacks are dropped without being called, and the status
            // display gets one failure in their place.
            requests.Clear();
            isSending = false;
            statusDisplay?.HandleFieldResponse(false);
            onLostConnectionError?.Invoke();
            return true;
        }

        /// <summary>
        /// Builds the flat list the server reads as name, value, name, value: the id only for
        /// updates, then the shared node fields, then the class-only or lesson-only fields.
        /// </summary>
        private static object[] NodeParameters(TreeObject node, bool withId)
        {
            var parameters = new List<object>();
            if (withId)
            {
                parameters.Add("id");
                parameters.Add(node.id);
            }

            // Text fields are never null on the wire, numbers use invariant digits and flags are
            // "1" or "0". A top-level node has an empty parentId, and no prerequisite is sent as
            // "0". A lesson with song 12 adds "song_id", "12".
            parameters.AddRange(new object[]
            {
                "nodeType", node.nodeType.ToString(),
                "parentId", node.parent != null ? node.parent.id : string.Empty,
                "title", node.title ?? string.Empty,
                "description", node.description ?? string.Empty,
                "num_order", node.num_order.ToString(CultureInfo.InvariantCulture),
                "videoURL", node.videoURL ?? string.Empty,
                "flg_active", node.flg_active ? "1" : "0",
                "difficulty", node.difficulty.ToString(CultureInfo.InvariantCulture),
                "preRequiredId", string.IsNullOrEmpty(node.preRequiredId) ? "0" : node.preRequiredId
            });

            var classData = node as ClassData;
            if (classData != null)
            {
                parameters.AddRange(new object[] { "flg_public", classData.flg_public ? "1" : "0", "cover_img", classData.cover_img ?? string.Empty });
            }

            var lessonData = node as LessonData;
            if (lessonData != null)
            {
                parameters.AddRange(new object[] { "song_id", lessonData.song_id.ToString(CultureInfo.InvariantCulture) });
            }

            return parameters.ToArray();
        }

        /// <summary>
        /// A node of the given level and, under "childList", the nodes of the level below.
        /// </summary>
        private static TreeObject JsonExtractNode(JsonData json, ClassNodeType nodeType)
        {
            // The level decides the node type, and any level other than Class, Module or Topic
            // builds a lesson.
            TreeObject node;
            switch (nodeType)
            {
                case ClassNodeType.Class:
                    node = new ClassData
                    {
                        flg_public = JsonString(json, "flg_public") == "1",
                        cover_img = JsonString(json, "cover_img")
                    };
                    break;
                case ClassNodeType.Module:
                    node = new ModuleData();
                    break;
                case ClassNodeType.Topic:
                    node = new TopicData();
                    break;
                default:
                    node = new LessonData { song_id = JsonInt(json, "song_id") };
                    break;
            }

            node.id = JsonString(json, "id");
            node.title = JsonString(json, "title");
            node.description = JsonString(json, "description");
            node.videoURL = JsonString(json, "videoURL");
            node.preRequiredId = JsonString(json, "preRequiredId");
            node.num_order = JsonInt(json, "num_order");
            // A loaded node starts with no pending move because its previous order equals its
            // order.
            node.prev_num_order = node.num_order;
            node.difficulty = JsonInt(json, "difficulty");
            // Only the text "1" counts as true, and a missing flag reads as false.
            node.flg_active = JsonString(json, "flg_active") == "1";

            // Children are built at the level this node's childNodeType names, recursing until a
            // level with None. A missing, null or non-array childList leaves the node without
            // children.
            if (node.childNodeType != ClassNodeType.None && json.Keys.Contains("childList") && json["childList"] != null && json["childList"].IsArray)
            {
                foreach (JsonData childJson in json["childList"])
                {
                    node.childList.Add(JsonExtractNode(childJson, node.childNodeType));
                }
            }

            return node;
        }

        private static string JsonString(JsonData json, string key)
        {
            // A missing key or null value reads as the empty string.
            return json.Keys.Contains(key) && json[key] != null ? json[key].ToString() : string.Empty;
        }

        private static int JsonInt(JsonData json, string key)
        {
            int value;
            // Anything that isn't an integer, including a missing key, reads as 0.
            return int.TryParse(JsonString(json, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
