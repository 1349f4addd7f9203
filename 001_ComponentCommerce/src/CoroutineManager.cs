/*
 * Runs coroutines in named groups. Each id lazily gets its own child GameObject with an empty
 * component, so Stop(id) halts only that group's coroutines. Instance is assigned in Awake, so
 * callers need the manager to have woken first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Component_Commerce
{
	public class CoroutineManager : MonoBehaviour
	{
		public static CoroutineManager Instance { get; private set; }

		private Dictionary<string, CoroutineManagerGroup> gos = new Dictionary<string, CoroutineManagerGroup>();

		public void Run(string id, IEnumerator coroutine)
		{
			GetObject(id).StartCoroutine(coroutine);
		}

		public void Stop(string id)
		{
			GetObject(id).StopAllCoroutines();
		}

		private void Awake()
		{
			Instance = this;
		}

		private CoroutineManagerGroup GetObject(string id)
		{
			if (gos.TryGetValue(id, out var co))
			{
				return co;
			}

			// An unknown id creates and caches a new group, even when it was passed to Stop.
			co = new GameObject(id).AddComponent<CoroutineManagerGroup>();
			co.transform.SetParent(transform, false);
			gos[id] = co;

			return co;
		}

		public class CoroutineManagerGroup : MonoBehaviour
		{
		}
	}
}
