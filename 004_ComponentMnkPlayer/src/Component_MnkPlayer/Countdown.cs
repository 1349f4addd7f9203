/*
 * Plays a beat-by-beat count before playback. Begin activates the object and starts a coroutine
 * that ticks the metronome and updates the label once per beat, then calls End. End stops the
 * coroutines, runs the callback once and hides the object; Skip and Escape jump straight to End.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer {
	/** <summary> Counts down from N and invokes and callback once done </summary> */
	public class Countdown : MonoBehaviour {
		private Action callback;

		[SerializeField]
		private Text numberLabel;

		public void Begin(int numerator, int denominator, float tempo, float speed, Action callback) {
			// Seconds per count: denominator 4, tempo 120, speed 1 gives 60 / 480 × 4 = 0.5 s.
			float delay = 60f / (denominator * tempo * speed) * 4;

			this.callback = callback;

			gameObject.SetActive(true);
			StartCoroutine(this.CountdownCoroutine(numerator, delay));
		}

		public bool Escape() {
			Skip();
			return true;
		}

		[UsedImplicitly]
		public void Skip() {
			End();
		}

		private IEnumerator CountdownCoroutine(int count, float delay) {
			for (int i = 1; i <= count; ++i) {
				// True is passed only on the first count.
				Sounds.Metronome(i == 1);

				this.numberLabel.text = i.ToString();
				yield return new WaitForSeconds(delay);
			}

			End();
		}

		private void End() {
			StopAllCoroutines();
			if (this.callback != null) {
				this.callback();
				// Cleared after the call so a repeated End cannot run it twice.
				this.callback = null;
			}

			gameObject.SetActive(false);
		}
	}
}
