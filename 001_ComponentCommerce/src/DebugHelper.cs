/*
 * Test aid that runs a callback after DebugDelay seconds and holds a flag for simulating network
 * problems, which can be set from the inspector or through SetSimulateNetworkProblem.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace Component_Commerce
{
    public class DebugHelper : MonoBehaviour
    {
        public bool SimulateNetworkProblem = false;

        public void DebugAsync(Action callback)
        {
            // Started on the Commerce instance, so Start must have set Instance, and the delay
            // keeps running even if this object is deactivated.
            Commerce.Instance.StartCoroutine(DebugAsyncCoroutine(callback));
        }

        [UsedImplicitly]
        public void SetSimulateNetworkProblem(bool value)
        {
            SimulateNetworkProblem = value;
        }

        public float DebugDelay = 1f;

        [SerializeField]
        private Text debugLabel;

        private IEnumerator DebugAsyncCoroutine(Action callback)
        {
            yield return new WaitForSeconds(DebugDelay);

            callback?.Invoke();
        }
    }
}
