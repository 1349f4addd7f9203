/*
 * Loads an AudioClip from an AssetBundle, a Resources path, or directly, and reports its samples
 * through an AudioLoaderResult. The result is called with success false and null data when no clip
 * is found. Every loading route ends in LoadFromAudioClip.
 */
using System.Collections;
using UnityEngine;

namespace Component_Calrero
{
    public static class AudioLoader
    {
        #region AssetBundle

        public static void LoadFromAssetBundle(AssetBundle assetBundle, string path, AudioLoaderResult result)
        {
            var clip = assetBundle.LoadAsset<AudioClip>(path);
            LoadFromAudioClip(clip, result);
        }

        /// <summary>
        /// This is a coroutine, so the caller must start it. The result is called only after the
        /// asynchronous request completes.
        /// </summary>
        public static IEnumerator LoadFromAssetBundleAsync(AssetBundle assetBundle, string path,
            AudioLoaderResult result)
        {
            var request = assetBundle.LoadAssetAsync<AudioClip>(path);
            yield return request;

            // The as cast turns a missing or non-clip asset into null, which then reports failure.
            LoadFromAudioClip(request.asset as AudioClip, result);
        }

        #endregion

        #region AudioClip

        public static void LoadFromAudioClip(AudioClip audioclip, AudioLoaderResult result)
        {
            // Because null is handled here, GetDataAndInfo's silent fallback is never reached
            // through this loader.
            if (audioclip == null)
            {
                result.Invoke(false, null, 0, 0);
                return;
            }

            float[] data;
            int channels;
            int samplerate;
            audioclip.GetDataAndInfo(out data, out channels, out samplerate);

            result.Invoke(true, data, channels, samplerate);
        }

        #endregion

        #region Resources

        public static void LoadFromResources(string path, AudioLoaderResult result)
        {
            var clip = Resources.Load<AudioClip>(path);
            LoadFromAudioClip(clip, result);
        }

        public static IEnumerator LoadFromResourcesAsync(string path, AudioLoaderResult result)
        {
            var request = Resources.LoadAsync<AudioClip>(path);
            yield return request;

            LoadFromAudioClip(request.asset as AudioClip, result);
        }

        #endregion
    }
}
