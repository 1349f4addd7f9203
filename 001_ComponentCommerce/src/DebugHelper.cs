using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_EDITOR
using JetBrains.Annotations;
#endif

namespace Component_Commerce
{
    public class DebugHelper : MonoBehaviour
    {
        #if UNITY_EDITOR
        public bool SimulateNetworkProblem = false;

        public void DebugAsync(Action callback)
        {
            Commerce.Instance.StartCoroutine(DebugAsyncCoroutine(callback));
        }

        [UsedImplicitly]
        public void SetSimulateNetworkProblem(bool value)
        {
            SimulateNetworkProblem = value;
        }

        public float DebugDelay = 1f;
        #endif

        [SerializeField]
        private Text debugLabel;

        #if UNITY_EDITOR
        private IEnumerator DebugAsyncCoroutine(Action callback)
        {
            yield return new WaitForSeconds(DebugDelay);

            callback?.Invoke();
        }
        #endif
    }
}
