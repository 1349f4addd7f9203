/*
 * Supplies instruments from asset bundle files on disk, each mapped to a BankProgramIndex parsed
 * from its file name. Load starts a coroutine on the manager MonoBehaviour. That coroutine opens
 * or reuses the bundle and reads the first .txt asset as the instrument definition. It streams
 * samples through AudioLoader from the same bundle and waits for the instrument to finish
 * initializing before calling back. Bundles are cached and reference-counted per program while
 * loads are in flight. The last load to finish unloads its bundle, and any failure calls back with
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Component_SongPlayer;
using UnityEngine;

namespace Component_Calrero
{
    public class LocalAssetBundleLoader : InstrumentLoader
    {
        /// <summary>
        /// Set only by the directory constructor; Refresh rescans only when it is present.
        /// </summary>
        private readonly string directory;
        private readonly MonoBehaviour manager;

        /// <summary>
        /// Open bundles, kept only while at least one load for that program is in progress.
        /// </summary>
        private readonly Dictionary<BankProgramIndex, AssetBundle> programBundles =
            new Dictionary<BankProgramIndex, AssetBundle>();

        private readonly Dictionary<BankProgramIndex, string> programPaths =
            new Dictionary<BankProgramIndex, string>();

        /// <summary>
        /// Number of loads in progress per program. When it reaches zero, the bundle is unloaded.
        /// </summary>
        private readonly Dictionary<BankProgramIndex, int> programBundleUsers =
            new Dictionary<BankProgramIndex, int>();

        /// <summary>
        /// Each full path is registered under the index parsed from its file name.
        /// </summary>
        public LocalAssetBundleLoader(MonoBehaviour manager, string[] paths)
        {
            this.manager = manager;
            directory = null;

            RegisterPaths(paths);
        }

        /// <summary>
        /// Joins each file name onto the directory, then registers the results as fixed paths.
        /// </summary>
        public LocalAssetBundleLoader(MonoBehaviour manager, string directory, string[] fileNames)
        {
            this.manager = manager;
            this.directory = null;

            var paths = fileNames.Select(fileName => Path.Combine(directory, fileName));
            RegisterPaths(paths);
        }

        /// <summary>
        /// Scans the directory now and again on each Refresh.
        /// </summary>
        public LocalAssetBundleLoader(MonoBehaviour manager, string directory)
        {
            this.manager = manager;
            this.directory = directory;

            Refresh();
        }

        public List<KeyValuePair<BankProgramIndex, string>> ProgramNames
        {
            get
            {
                var programNames = new List<KeyValuePair<BankProgramIndex, string>>();

                foreach (var keyValue in programPaths)
                {
                    var programIndex = keyValue.Key;
                    var programName = Path.GetFileNameWithoutExtension(keyValue.Value);
                    // The text after the first space becomes the display name, so "x Grand
                    // Piano.bundle" yields "Grand Piano". A name with no space is kept whole.
                    var spaceIndex = programName.IndexOf(" ");
                    var name = spaceIndex != -1 ? programName.Substring(spaceIndex + 1) : programName;
                    var pair = new KeyValuePair<BankProgramIndex, string>(programIndex, name);
                    programNames.Add(pair);
                }

                return programNames;
            }
        }

        public IEnumerable<BankProgramIndex> Programs => programPaths.Keys;

        public bool CanLoad(BankProgramIndex index)
        {
            return programPaths.ContainsKey(index);
        }

        /// <summary>
        /// The callback runs later, from the coroutine, never inside this call.
        /// </summary>
        public void Load(BankProgramIndex index, Action<Instrument> callback)
        {
            manager.StartCoroutine(LoadCoroutine(index, callback));
        }

        public void Refresh()
        {
            // Only loaders built from a directory rescan; loaders built from paths keep their
            // list.
            if (directory == null) return;

            string[] paths = null;
            
            if (Directory.Exists(directory))
            {
                var files =
                    from file in Directory.GetFiles(directory)
                    where !file.EndsWith(".meta")
                    select file;

                paths = files.ToArray();
            }


            // A missing directory passes null, which clears every registered program.
            RegisterPaths(paths);
        }

        private IEnumerator LoadCoroutine(BankProgramIndex index, Action<Instrument> callback)
        {
            if (programPaths.ContainsKey(index))
            {
                var path = programPaths[index];

                AssetBundle bundle;
                // A second load of the same program reuses the bundle that is already open instead
                // of opening the file again.
                if (!programBundles.TryGetValue(index, out bundle))
                {
                    Debug.Log("Loading asset bundle at: " + path);
                    var assetBundleRequest = AssetBundle.LoadFromFileAsync(path);
                    yield return assetBundleRequest;

                    bundle = assetBundleRequest.assetBundle;
                    // The user count has not been raised yet, so failure here needs no release.
                    if (bundle == null)
                    {
                        callback(null);
                        yield break;
                    }

                    programBundles[index] = bundle;
                }

                // A missing entry reads as 0, so the first user stores 1.
                int users;
                programBundleUsers.TryGetValue(index, out users);
                programBundleUsers[index] = users + 1;

                // Asset names are searched for the first one ending in .txt, which is taken as the
                // instrument definition.
                var sfzPath = bundle.GetAllAssetNames().FirstOrDefault(name => name.EndsWith(".txt"));
                if (sfzPath == null)
                {
                    ReleaseBundle(index);
                    callback(null);
                    yield break;
                }
                var sfzTextAssetRequest = bundle.LoadAssetAsync<TextAsset>(sfzPath);
                yield return sfzTextAssetRequest;

                var sfzFile = sfzTextAssetRequest.asset as TextAsset;
                if (sfzFile == null)
                {
                    ReleaseBundle(index);
                    callback(null);
                    yield break;
                }

                // Sample names in the definition are resolved relative to the folder that holds
                // the definition inside the bundle.
                var sampleDirectory = Path.GetDirectoryName(sfzPath);

                var instrument = new Instrument();

                instrument.Initialize(
                    loadSfz =>
                    {
                        using (var stream = sfzFile.text.ToStream())
                        {
                            loadSfz(stream);
                        }
                    },
                    (sample, loadAudio) =>
                    {
                        // Each sample is loaded as its own coroutine, and its data is handed to
                        // the instrument through loadAudio.
                        var samplePath = sampleDirectory + "/" + sample;
                        manager.StartCoroutine(AudioLoader.LoadFromAssetBundleAsync(bundle, samplePath,
                            new AudioLoaderResult((success, data, channels, samplingRate) =>
                            {
                                loadAudio(data, channels, samplingRate);
                            })));
                    });

                // Polls four times a second until every sample callback has reached the
                // instrument.
                while (!instrument.Initialized)
                {
                    yield return new WaitForSeconds(0.25f);
                }

                // Only the last loader of this program unloads the bundle. Unload(true) also frees
                // assets loaded from it.
                if (ReleaseBundle(index))
                {
                    Debug.Log("Unloading asset bundle at: " + path);
                    programBundles.Remove(index);
                    bundle.Unload(true);
                }
                bundle = null;

                GC.Collect();

                callback(instrument);
            }
            else
            {
                callback(null);
            }
        }

        /// <summary>
        /// Precondition: the program has a user count entry. Returns true when this was the last
        /// user, and removes the entry, for example going from 1 to 0.
        /// </summary>
        private bool ReleaseBundle(BankProgramIndex index)
        {
            var users = programBundleUsers[index] - 1;
            if (users > 0)
            {
                programBundleUsers[index] = users;
                return false;
            }

            programBundleUsers.Remove(index);
            return true;
        }

        private void RegisterPaths(IEnumerable<string> pathsToRegister)
        {
            programPaths.Clear();

            if (pathsToRegister != null)
            {
                foreach (var path in pathsToRegister)
                {
                    // Paths are replaced wholesale. If two files parse to the same index, the
                    // later one wins.
                    var index = BankProgramIndex.Parse(Path.GetFileName(path));
                    programPaths[index] = path;
                }
            }
        }
    }
}
