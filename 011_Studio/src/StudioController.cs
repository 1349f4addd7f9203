/*
 * Connects the studio scene to the commerce system. On start it makes sure the CommerceMain scene
 * is loaded, registers callbacks that create and fill StudioContent, build the song package editor
 * and serve cached lookup lists, then requests genres, languages and tags from the web API. Each
 * list that arrives is cached once and passed to the editor; if the editor does not exist yet, the
 * list waits in a buffer field until InitializeSongPackageEditor builds the editor and applies it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Component_Commerce;
using Component_MnkEditor;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Studio
{
    /// <inheritdoc />
    public class StudioController : MonoBehaviour
    {
        [SerializeField]
        private GameObject songPackagePrefab;

        [SerializeField]
        private bool dorderiaEditorOnly;

        /// <summary>
        /// Buffers for lists that arrive before the editor exists; emptied once they are applied to
        /// the editor.
        /// </summary>
        List<string> temporaryListOfLanguages = new List<string>();
        List<string> temporaryListOfGenres = new List<string>();
        List<string> temporaryListOfTags = new List<string>();
         
        private SongPackageEditor songPackagedEditor;

        /// <summary>
        /// Lookup lists keyed by request type; RequestCachedData reads from it.
        /// </summary>
        private Dictionary<DataRequestType, List<string>> cachedData;

        public LayerMask layer;

        ///<inheritdoc />
        IEnumerator Start()
        {
            InitializeScreen();

            if (dorderiaEditorOnly)
            {
                // When the flag is set, adds a handler to LoginOverride.Callback that loads the
                // DorderiaEditor scene.
                LoginOverride.Callback += () => SceneManager.LoadScene("DorderiaEditor");
            }

            // CommerceMain is loaded additively only if it is not already loaded, and the Commerce
            // hooks below are assigned only after the load finishes and one more frame end passes.
            if (!SceneManager.GetSceneByName("CommerceMain").isLoaded)
            {
                yield return SceneManager.LoadSceneAsync("CommerceMain", LoadSceneMode.Additive);
                yield return new WaitForEndOfFrame();
            }

            // From here Commerce creates new content as StudioContent, fills it from JSON, builds
            // the editor under a parent it supplies and asks this controller for lookup lists.
            Commerce.Instance.OnRequestNewContentClass = GetStudioContent;
            Commerce.Instance.OnRequestSetContentData = SetStudioContent;
            Commerce.Instance.OnRequestInitializeEditor = InitializeSongPackageEditor;
            Commerce.Instance.OnRequestData = RequestCachedData;

            cachedData = new Dictionary<DataRequestType, List<string>>();

            // Each request reports through its own callback, so the lists may arrive in any order,
            // before or after the editor is built.
            StartRequests();
        }

        /// <summary>
        /// If the type is not cached yet, the callback is never invoked.
        /// </summary>
        private void RequestCachedData(DataRequestType type, Action<List<string>> onDataRetrieved)
        {
            if (cachedData.ContainsKey(type))
            {
                onDataRetrieved(cachedData[type]);
            }
        }

        private void InitializeScreen()
        {
            // The key defaults to 1 when absent, so only the first run switches to a maximized
            // window, then stores 0.
            if (PlayerPrefs.GetInt("FistLoadingTime", 1) == 1)
            {
                PlayerPrefs.SetInt("FistLoadingTime", 0);
                Screen.fullScreenMode = FullScreenMode.MaximizedWindow;
                Screen.fullScreen = false;
            }
        }

        private void StartRequests()
        {
            RequestGenres();
            RequestLanguages();
            RequestTags();
        }

        private void InitializeSongPackageEditor(Transform editorParent)
        {
            // The editor is built at most once; later calls, even with another parent, do nothing.
            if (songPackagedEditor != null)
            {
                return;
            }
                
            // Passing false to SetParent keeps the prefab's local layout under the new parent; the
            // editor is then registered with Commerce, initialized, and its Changed event
            // forwarded to Commerce.
            songPackagedEditor = Instantiate(songPackagePrefab).GetComponent<SongPackageEditor>();
            songPackagedEditor.transform.SetParent(editorParent, false);
            Commerce.Instance.RegisterCommerce(songPackagedEditor, songPackagedEditor.gameObject);
            songPackagedEditor.Initialize();
            songPackagedEditor.Changed += Commerce.Instance.EditorChanged;
            
            // Applies lists that arrived before the editor existed, then clears each buffer so it
            // is not applied twice.
            if (temporaryListOfLanguages.Count > 0)
            {
                songPackagedEditor.SetLanguages(temporaryListOfLanguages);
                temporaryListOfLanguages.Clear();
            }
            
            if (temporaryListOfTags.Count > 0)
            {
                songPackagedEditor.SetTags(temporaryListOfTags);
                temporaryListOfTags.Clear();
            }
            
            if (temporaryListOfGenres.Count > 0)
            {
                songPackagedEditor.SetGenres(temporaryListOfGenres);
                temporaryListOfGenres.Clear();
            }
        }

        private Content GetStudioContent()
        {
            return new StudioContent();
        }

        /// <summary>
        /// Casts assume the content came from GetStudioContent; songName is copied from the
        /// content's Name rather than read from the JSON.
        /// </summary>
        private Content SetStudioContent(Content contentToEdit, JsonData userData)
        {
            ((StudioContent)contentToEdit).musicDirector = (string)GetStringValue(userData["musicDirector"]);
            ((StudioContent)contentToEdit).language = (string)GetStringValue(userData["language"]);
            ((StudioContent)contentToEdit).lyricist = (string)GetStringValue(userData["lyricist"]);
            ((StudioContent)contentToEdit).movieName = (string)GetStringValue(userData["movieName"]);
            ((StudioContent)contentToEdit).songName = contentToEdit.Name;

            return contentToEdit;
        }

        /// <summary>
        /// Returns an empty string when the JSON value is null, otherwise its string cast.
        /// </summary>
        private string GetStringValue(JsonData userData)
        {
            if (userData is object)
            {
                return (string)userData;
            }

            return string.Empty;
        }

        private void RequestGenres()
        {
            WebAPI.GenresGet((bool success, IEnumerable < string> listOfGenres) =>
            {
                if (success)
                {
                    // Only the first successful result per type is cached; later results still
                    // reach the editor but leave the cache unchanged.
                    if (!cachedData.ContainsKey(DataRequestType.GENRES))
                    {
                        cachedData.Add(DataRequestType.GENRES, listOfGenres.ToList());
                    }

                    if (songPackagedEditor != null)
                    {
                        songPackagedEditor.SetGenres(listOfGenres);
                    }
                    else
                    {
                        // Replaces the buffer rather than appending, so only the latest list waits
                        // for the editor.
                        temporaryListOfGenres = listOfGenres.ToList();
                    }
                }
                else
                {
                    Debug.LogWarning("Genres list can not be caught!");
                }
            } );
        }
        /// <summary>
        /// Same flow as RequestGenres, applied to the language list and its buffer.
        /// </summary>
        private void RequestLanguages()
        {
            WebAPI.LanguagesGet((bool success, IEnumerable < string> listOfLanguagues) =>
            {
                if (success)
                {
                    if (!cachedData.ContainsKey(DataRequestType.LANGUAGES))
                    {
                        cachedData.Add(DataRequestType.LANGUAGES, listOfLanguagues.ToList());
                    }

                    if (songPackagedEditor != null)
                    {
                        songPackagedEditor.SetLanguages(listOfLanguagues);
                    }
                    else
                    {
                        temporaryListOfLanguages = listOfLanguagues.ToList();
                    }
                }
                else
                {
                    Debug.LogWarning("Languages list can not be caught!");
                }
            } );
        }

        /// <summary>
        /// Same flow as RequestGenres, applied to the tag list and its buffer.
        /// </summary>
        private void RequestTags()
        {
            WebAPI.TagsGet((bool success, IEnumerable < string> listOfTags) =>
            {
                if (success)
                {
                    if (!cachedData.ContainsKey(DataRequestType.TAGS))
                    {
                        cachedData.Add(DataRequestType.TAGS, listOfTags.ToList());
                    }

                    if (songPackagedEditor != null)
                    {
                        songPackagedEditor.SetTags(listOfTags);
                    }
                    else
                    {
                        temporaryListOfTags = listOfTags.ToList();
                    }
                }
                else
                {
                    Debug.LogWarning("Tags list can not be caught!");
                }
            } );
        }
    }
}
