/*
 * Shows the current channel's score or tab as a scrolling full-page layout in place of the regular
 * music view. It adds a moving playback marker, loop-region highlights, and play, stop and
 * tap-to-seek controls. Initialize must run first: it takes the player and music view from the
 * controller, sizes the marker smoothing buffer from the audio settings, and sets initialized.
 * Open loads the score, wraps each measure in measures and schedules the resize and scroll
 * coroutines, while Close undoes this and shows the music view again. Each LateUpdate moves the
 * marker, auto-scrolls while playing and culls offscreen measures; offsets of 75 and 150 convert
 * between measure and content coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Component_Gakufu;
using Component_MusicView;
using Component_MusicView.Songs;
using Component_MusicView.Viewer;
using Component_Calrero;
using JetBrains.Annotations;
using Calrero.Data;
using UnityEngine;
using UnityEngine.UI;
using Debug=UnityEngine.Debug;
using CalreroSong=Component_SongPlayer.Song;
using Component_DorderiaPlayer;

namespace Component_MnkPlayer {

	/** <summary> MusicView used in Dalnodex as opposed to EventView </summary> */
	public class PageView : MonoBehaviour {
		private const float ScrollDelay = 0.15f;

		public Action<bool> OnOpenOrClose;
		public Action RequestGotoPlayback;

		[NonSerialized]
		public bool CountdownEnabled = true;

		/// <summary>
		/// One adapter per measure of pageScoreView, in score order; OnContentTapped and SetMarker
		/// treat index i as song measure i + 1.
		/// </summary>
		private readonly List<IMusicViewMeasure> measures = new List<IMusicViewMeasure>();

		/// <summary>
		/// Counts Processed callbacks since the last LateUpdate, which reads and zeroes it in one
		/// atomic step.
		/// </summary>
		private int audioProcessedCount;
		private CanvasScaler canvasScaler;
		private PlaybackController controller;

		[SerializeField]
		private Countdown countdown;

		/// <summary>
		/// Marker position and height in measure coordinates, written by SetMarker and shifted into
		/// content space in LateUpdate.
		/// </summary>
		private float currentMarkerHeight;
		private float currentMarkerX;
		private float currentMarkerY;

		[SerializeField]
		private RectTransform[] headers;

		[SerializeField]
		private GameObject hider;

		private bool initialized;
		private bool isOpen;

		[SerializeField]
		private Text keySignatureLabel;

		private float latency;
		private LatencyHelper latencyHelper;
		private List<RectTransform> loopRegions = new List<RectTransform>();

		[SerializeField]
		private RectTransform loopRegionPrototype;

		private DalnodexPlayer dalnodexPlayer;

		[SerializeField]
		private RectTransform marker;

		private MusicView musicView;

		[SerializeField]
		private ScoreView pageScoreView;

		[SerializeField]
		private ToggleButton playButton;

		[SerializeField]
		private ScrollRect scrollRect;

		/// <summary>
		/// Accumulates time toward the next auto-scroll check; WaitAndResize sets it to 20 so the
		/// first check can happen immediately.
		/// </summary>
		private float scrollTimer;

		[SerializeField]
		private Text tempoLabel;

		/// <summary>
		/// Seconds since the last mouse press; auto-scroll waits until it exceeds 1.5.
		/// </summary>
		private float timeSinceLastClick;

		[SerializeField]
		private Text watermarkLabel;

		public event Action OnTapped;

		public float HeaderHeight {
			// Changes only the height of every header, keeping each width.
			set {
				foreach (RectTransform header in this.headers) {
					header.sizeDelta = new Vector2(header.sizeDelta.x, value);
				}
			}
		}

		public ScoreView ScoreView { get { return this.pageScoreView; } }

		public void Close() {
			// The callback fires only if the object was active, so closing an already hidden view
			// stays silent.
			if (gameObject.activeSelf) {
				Debug.Log("Will call custom callback for PageView closing");
				if (this.OnOpenOrClose != null) {
					this.OnOpenOrClose(false);
				}
			}

			this.isOpen = false;
			ClearLoopRegions();
			this.measures.Clear();

			// Unsubscribing stops the counter from growing while the view is hidden; Open
			// subscribes again.
			this.controller.DalnodexPlayer.Processed -= OnAudioProcessed;
			gameObject.SetActive(false);

			// Loading null score data empties the page before the regular music view returns.
			this.pageScoreView.Load(this.musicView.MusicFont, null, 0, ScoreViewMode.Grid);
			this.musicView.gameObject.SetActive(true);
		}

		public bool Escape() {
			// An active countdown handles the key first, and since Countdown.Escape always returns
			// true, escaping there ends the countdown without leaving page mode.
			if (this.countdown.gameObject.activeInHierarchy) {
				if (this.countdown.Escape()) {
					return true;
				}
			}

			OnBack();
			return true;
		}

		public void Initialize(PlaybackController controller) {
			this.controller = controller;
			this.dalnodexPlayer = this.controller.DalnodexPlayer;
			this.musicView = this.controller.MusicView;

			this.pageScoreView.Layout = ScoreView.LayoutMode.Vertical;

			this.canvasScaler = (CanvasScaler)GetComponentInParent(typeof (CanvasScaler));
			this.loopRegionPrototype.gameObject.SetActive(false);

			// Calculate latency
			int sampleRate = AudioSettings.outputSampleRate;
			int dspBufferSize;
			int numBuffers;
			AudioSettings.GetDSPBufferSize(out dspBufferSize, out numBuffers);

			this.latency = (float)(dspBufferSize * numBuffers) / sampleRate;

			// Calculate a lookbehind buffer that guesstimates when the audio is playing on speakers. The resolution is 
			// plusMinusSeconds / dspBufferSize * 2. A higher resolution means that the lookbehind is more exact, but
			// audio will sound choppier at the start due to the buffer startup. 
			const int plusMinusSeconds = 4096;
			// Integer division picks the history length: 4096 / 1024 = 4, a 256-sample buffer
			// gives 16, and 8192 gives 0, clamped to 0..16. With 4 buffers of 1024 samples,
			// latencyHelper holds 4 + 4 = 8 entries.
			int lookbehind = Mathf.FloorToInt(plusMinusSeconds / dspBufferSize);
			lookbehind = Mathf.Clamp(lookbehind, 0, 16);

			this.latencyHelper = new LatencyHelper(numBuffers + lookbehind);

			this.OnTapped += () => {
				Sounds.Tap();

				// OnContentTapped seeks before raising OnTapped, so this reads the newly seeked
				// position.
				int tick = (int)this.controller.DalnodexPlayer.CurrentPosition;
				PlaybackEvents.Trigger(PlaybackEvents.Events.Seek, tick);
			};

			this.controller.DalnodexPlayer.PlaybackEnded += () => {
				if (!gameObject.activeInHierarchy) {
					return; // changing notes at end of song triggers event
				}

				OnPlaybackEnded();

				// The stopped-state event carries the song's measure count as its second value.
				int measure = this.controller.MusicView.Notation.Song.Measures.Count;
				PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackState,
					new PlaybackEvents.Pair<bool, int> {A = false, B = measure});
			};

			scrollRect.GetComponent<DimensionsChangeEvent>().DimensionsChanged += OnScrollRectDimensionsChanged;
			this.initialized = true;
		}

		public void OnAudioProcessed() {
			Interlocked.Increment(ref this.audioProcessedCount);
		}

		[UsedImplicitly]
		public void OnBack() {
			ExitPageMode();
		}

		[UsedImplicitly]
		public void OnContentTapped(Vector2 location) {
			// Undoes the +75 / −150 shift used when placing the marker and loop regions. A measure
			// is hit when x lies in [X, X + Width) and y lies between Y − Height − 75 and Y + 75.
			location.x = location.x - 75;
			location.y = location.y + 150;
			const float padding = 75;

			for (int i = 0; i < this.measures.Count; ++i) {
				IMusicViewMeasure info = this.measures[i];
				if (info.X <= location.x &&
				    info.X + info.Width > location.x &&
				    info.Y + padding >= location.y &&
				    info.Y - info.Height - padding < location.y) {
					long start = this.controller.MusicView.Notation.Song.GetMeasureStart(i + 1);
					long end = this.controller.MusicView.Notation.Song.GetMeasureEnd(i + 1);

					float dx = location.x - info.X;

					// The click's fraction across the measure scales its tick span: start 0, end
					// 1919, fraction 0.5 gives 0 + 0.5 × 1920 = 960.
					long tick = (long)(start + (info.GetDisplacementInMeasure(dx)) * (end - start + 1));
					this.dalnodexPlayer.Seek(tick);

					// Only the first matching measure is used, whether or not anyone listens to
					// OnTapped.
					if (this.OnTapped == null) {
						break;
					}

					this.OnTapped();
					return;
				}
			}
		}

		[UsedImplicitly]
		public void OnPlayButtonPressed() {
			if (!HasSong()) {
				return;
			}

			// Captured before play starts, so the play-state event reports the tick playback
			// begins from.
			int currentTick = (int)this.controller.DalnodexPlayer.CurrentPosition;

			if (!this.controller.DalnodexPlayer.IsPlaying) {
				this.controller.MusicView.FocusOnMarker();
				// The scroll check waits a frame so FocusOnMarker's change is in place first.
				StartCoroutine(DelayedScrollIfMarkerOutsideScreen());

				// Play begins only after the countdown, or at once when countdowns are disabled.
				DoCountdown(PlaybackPlay);

				PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackState,
					new PlaybackEvents.Pair<bool, int> {A = true, B = currentTick});
				return;
			}

			PlaybackPause();
			Sounds.Tap();

			PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackState,
				new PlaybackEvents.Pair<bool, int> {A = false, B = currentTick});
		}

		[UsedImplicitly]
		public void OnStopButtonPressed() {
			if (!HasSong()) {
				return;
			}

			// Both values are read before Stop. A playing song reports a stop at the old tick,
			// while a stopped song reports a seek to the position Stop left.
			bool isPlaying = this.controller.DalnodexPlayer.IsPlaying;
			int currentTick = (int)this.controller.DalnodexPlayer.CurrentPosition;

			PlaybackStop();
			Sounds.Tap();

			if (isPlaying) {
				PlaybackEvents.Trigger(PlaybackEvents.Events.PlaybackState,
					new PlaybackEvents.Pair<bool, int> {A = false, B = currentTick});
				return;
			}

			int tick = (int)this.controller.DalnodexPlayer.CurrentPosition;
			PlaybackEvents.Trigger(PlaybackEvents.Events.Seek, tick);
		}

		public void Open() {
			// The open callback fires only when the view was hidden beforehand.
			bool callCustomCallback = !gameObject.activeSelf;

			this.isOpen = true;
			this.musicView.CopyLabels(this.tempoLabel, this.keySignatureLabel);

			this.musicView.gameObject.SetActive(false);

			// The hider stays up until WaitAndResize has fitted and scrolled the page.
			this.hider.SetActive(true);
			gameObject.SetActive(true);

			this.measures.Clear();
			ClearLoopRegions();

			if (this.musicView.Notation != null) {
				ScoreData scoreData = null;

				// Score modes load the score and tab modes load the tab; any other mode leaves
				// scoreData null and falls through to ExitPageMode.
				if (this.musicView.CurrentMode.IsScore()) {
					scoreData = this.musicView.Notation.GetScore(this.musicView.Channel);
				} else if (this.musicView.CurrentMode.IsTab()) {
					scoreData = this.musicView.Notation.GetTab(this.musicView.Channel);
				}


				if (scoreData != null) {
					this.pageScoreView.Load(
						this.musicView.MusicFont,
						scoreData,
						this.dalnodexPlayer.Transpose,
						this.musicView.ScoreViewNoteNameMode
					);

					foreach (MeasureView mv in this.pageScoreView.Measures) {
						var info = new GakufuMeasureAdapter(mv);
						this.measures.Add(info);
					}

					StartCoroutine(WaitAndResize());
					StartCoroutine(GotoStartOfScore());
					UpdatePlayButton();
					CreateLoopRegions();

					this.controller.DalnodexPlayer.Processed += OnAudioProcessed;
					ForceMarkerUpdate();

					if (!callCustomCallback) {
						return;
					}

					Debug.Log("Will call custom callback for PageView opening");
					if (this.OnOpenOrClose != null) {
						this.OnOpenOrClose(true);
					}
					return;
				}
			}

			ExitPageMode();
		}

		public void SetWatermarkText(string value) {
			this.watermarkLabel.text = value;
		}

		/// <summary>
		/// Treats both ranges as closed, so touching ends count: (0, 10) and (10, 20) overlap. Each
		/// start is expected to be at most its end.
		/// </summary>
		private static bool Overlap(float aS, float aE, float bS, float bE) {
			if (aS >= bS && aS <= bE) {
				return true;
			}

			if (bS >= aS && bS <= aE) {
				return true;
			}

			return false;
		}

		private void ClearLoopRegions() {
			foreach (RectTransform rect in this.loopRegions) {
				Destroy(rect.gameObject);
			}

			this.loopRegions.Clear();
		}

		private void CreateLoopRegions() {
			// Regions are drawn only when both the player and the music view are looping.
			if (!this.controller.DalnodexPlayer.IsLooping) {
				return;
			}

			if (!this.controller.MusicView.IsLooping) {
				return;
			}

			int min = 0;
			int max = this.measures.Count - 1;

			if (!this.controller.MusicView.IsLoopingAll) {
				// Loop measure numbers are 1-based, and the range is inclusive once converted to
				// indices.
				min = this.controller.MusicView.LoopMeasureStart - 1;
				max = this.controller.MusicView.LoopMeasureEnd - 1;
			}

			const float padding = 60; 

			for (int f = 0; f < this.measures.Count; ++f) {
				if (f < min || f > max) {
					continue;
				}

				IMusicViewMeasure measure = this.measures[f];
				RectTransform copy = Instantiate(this.loopRegionPrototype, this.loopRegionPrototype.parent);

				// Each highlight covers its measure plus 60 above and below, shifted into content
				// coordinates like the marker.
				copy.anchoredPosition = new Vector2(measure.X + 75, measure.Y - 150 + padding);
				copy.sizeDelta = new Vector2(measure.Width, measure.Height + padding * 2);
				copy.gameObject.SetActive(true);

				this.loopRegions.Add(copy);
			}
		}

		private IEnumerator DelayedScrollIfMarkerOutsideScreen() {
			yield return new WaitForEndOfFrame();
			ScrollIfMarkerOutsideScreen();
		}

		private void DoCountdown(Action callback) {
			if (!this.CountdownEnabled) {
				callback();
				return;
			}

			this.playButton.gameObject.SetActive(false);

			// The beat count comes from the time signature at tick 0, while the tempo is taken at
			// the current tick.
			TimeSignature timeSig = this.controller.MusicView.Notation.Song.GetTimeSignatureAt(0);
			int numerator = timeSig.Numerator;
			int denominator = timeSig.Denominator;
			float tempo = this.controller.MusicView.Notation.Song.GetTempoAt(this.controller.DalnodexPlayer.CurrentTick);
			float speed = this.controller.DalnodexPlayer.Speed;

			// The play button is hidden during the countdown and returns just before playback
			// starts.
			this.countdown.Begin(numerator, denominator, tempo, speed, () => {
				this.playButton.gameObject.SetActive(true);
				callback();
			});
		}

		private void DoCulling() {
			RectTransform viewport = this.scrollRect.viewport;
			RectTransform content = this.scrollRect.content;

			float cs = content.localScale.y;

			float scrolled = content.anchoredPosition.y;
			float size = scrolled + viewport.rect.height;

			int mc = this.measures.Count;
			for (int i = 0; i < mc; ++i) {
				IMusicViewMeasure measure = this.measures[i];

				// Measure top and bottom in scaled content distance from the top, widened by 135
				// on both sides so notes reaching past the measure box are not culled. Each result
				// is then compared with the visible range from scrolled to scrolled plus the
				// viewport height.
				float tt = (150f - measure.Y) * cs;
				float tb = tt + measure.Height * cs;

				const float lastNoteMaxHeight = 135f;
				tt -= lastNoteMaxHeight;
				tb += lastNoteMaxHeight;

				bool visible = Overlap(scrolled, size, tt, tb);
				measure.SetVisible(visible);
			}
		}

		private void ExitPageMode() {
			if (this.RequestGotoPlayback != null) {
				// Does nothing when no handler is assigned.
				this.RequestGotoPlayback();
			}
		}

		private void FitToWidth() {
			float w = this.scrollRect.GetComponent<RectTransform>().rect.width;
			// The page is scaled so PageWidth plus 75 on each side fills the scroll rect: width
			// 1080 and PageWidth 1290 give a scale of 0.75.
			float mw = ScoreView.PageWidth + 150;

			this.scrollRect.content.localScale = Vector3.one * (w / mw);
			Debug.Log ("Resized page view to fit width");
		}

		private void ForceMarkerUpdate() {
			// Skipped before Initialize because latencyHelper does not exist yet.
			if (!this.initialized) {
				return;
			}

			this.latencyHelper.Set(this.dalnodexPlayer.CurrentPosition);
			SetMarker(this.latencyHelper.Get(), this.dalnodexPlayer.CurrentBeats);
		}

		private IEnumerator GotoStartOfScore() {
			yield return new WaitForEndOfFrame();
			this.scrollRect.normalizedPosition = new Vector2(0, 1);
		}

		private bool HasSong() {
			return this.controller != null && this.controller.DalnodexPlayer.Song != null;
		}

		private void LateUpdate() {
			if (!this.initialized) {
				return;
			}

			int changes = Interlocked.Exchange(ref this.audioProcessedCount, 0);
			if (changes > 0) {
				float displacement = this.dalnodexPlayer.CurrentPosition;
				float latest = this.latencyHelper.Latest();

				// Callbacks since the last frame are filled in by even steps: latest 10.0,
				// position 10.6 and 3 changes add 10.2, 10.4 and 10.6.
				float delta = (displacement - latest) / changes;
				float v = latest;
				while (changes > 0) {
					v += delta;
					this.latencyHelper.Add(v);
					changes--;
				}
			}

			SetMarker(this.latencyHelper.Get(), this.dalnodexPlayer.CurrentBeats);

			// The marker extends 70 above and below the row; dividing the height by localScale.y
			// keeps that size after the marker's own scaling.
			float amountToDecrease = 75 - 5;
			this.marker.localPosition = new Vector3(
				this.currentMarkerX + 75,
				this.currentMarkerY - 150 + amountToDecrease,
				this.marker.localPosition.z);
			this.marker.sizeDelta = new Vector2(this.marker.sizeDelta.x,
				(this.currentMarkerHeight + amountToDecrease * 2) / this.marker.localScale.y);

			if (Input.GetMouseButtonDown(0)) {
				this.timeSinceLastClick = 0;
			} else {
				this.timeSinceLastClick += Time.unscaledDeltaTime;
			}

			const float SnapBackVelocityThreshold = 0.2f;
			bool playing = this.controller.DalnodexPlayer.IsPlaying;
			// Auto-scroll runs only while playing with the scroll nearly still, no button held and
			// 1.5 s since the last press, and checks at most once per ScrollDelay.
			if (playing &&
				Mathf.Abs(this.scrollRect.velocity.y) < SnapBackVelocityThreshold &&
				!Input.GetMouseButton(0) &&
				this.timeSinceLastClick > 1.5f) {
				
				this.scrollTimer += Time.unscaledDeltaTime;
				if (this.scrollTimer >= ScrollDelay) {
					this.scrollTimer = 0;
					ScrollIfMarkerOutsideScreen();
				}
			}


			DoCulling();
		}

		private void OnPlaybackEnded() {
			UpdatePlayButton();
		}

		private void OnScrollRectDimensionsChanged() {
			if (!this.initialized) {
				return;
			}

			// Resizes before Open are ignored, since there is no loaded score to refit.
			if (!this.isOpen) {
				return;
			}

			FitToWidth();
			// Reload rebuilds the measure views, so the adapters and loop regions built from them
			// are recreated.
			RefreshScoreLayout();
		}

		private void RefreshScoreLayout() {
			this.pageScoreView.Reload();
			this.measures.Clear();

			foreach (MeasureView mv in this.pageScoreView.Measures) {
				var info = new GakufuMeasureAdapter(mv);
				this.measures.Add(info);
			}

			ClearLoopRegions();
			CreateLoopRegions();
		}

		private void PlaybackPause() {
			this.controller.DalnodexPlayer.Pause();
			UpdatePlayButton();
		}

		private void PlaybackPlay() {
			this.controller.DalnodexPlayer.Play();
			UpdatePlayButton();
		}

		private void PlaybackStop() {
			this.controller.DalnodexPlayer.Stop();
			this.controller.MusicView.Stop();
			ForceMarkerUpdate();
			StartCoroutine(DelayedScrollIfMarkerOutsideScreen());
			OnPlaybackEnded();
		}

		private void ScrollIfMarkerOutsideScreen() {
			RectTransform v = this.scrollRect.viewport;
			RectTransform c = this.scrollRect.content;
			float cs = c.localScale.y;

			float scrolled = c.anchoredPosition.y;
			float size = scrolled + v.rect.height;

			// Marker top and bottom as scaled distances from the content top, padded by 75.
			// Scrolling happens if either edge is outside the visible range.
			float my = -this.marker.anchoredPosition.y * cs;
			float mdy = my + this.marker.sizeDelta.y * cs * this.marker.localScale.y;

			const float padding = 75;
			my -= padding;
			mdy += padding;

			if (my < scrolled || mdy > size) {
				ScrollTo(my);
			}
		}

		private void ScrollTo(float y) {
			// Targets under 100 snap to the top, as do pages shorter than the viewport, and
			// targets past the end go to the bottom.
			if (y < 100) {
				y = 0;
			}

			if (y <= 0) {
				this.scrollRect.verticalNormalizedPosition = 1;
				return;
			}

			RectTransform v = this.scrollRect.viewport;
			RectTransform c = this.scrollRect.content;
			float cs = c.localScale.y;

			float vs = v.rect.height;
			float cys = c.rect.height * cs;

			if (cys <= vs) {
				this.scrollRect.verticalNormalizedPosition = 1;
				return;
			}

			float max = cys - vs;
			if (y >= max) {
				this.scrollRect.verticalNormalizedPosition = 0;
				return;
			}

			// The normalized position is 1 at the top: content 3000 tall, viewport 1000 and y 500
			// give max 2000 and 1 − 0.25 = 0.75.
			this.scrollRect.verticalNormalizedPosition = (1 - y / max);
		}

		private void SetMarker(float displacement, int beats) {
			// The integer part is a 1-based measure number and the fraction is progress through
			// it: 3.25 selects index 2 at offset 0.25.
			int index = Mathf.FloorToInt(displacement);
			float offset = displacement - index;
			--index;
			int mc = this.measures.Count;

			if (index < 0) {
				index = 0;
			}

			bool endOfSong = false;
			// A position past the last measure pins the marker to the end of that measure.
			if (index > mc - 1) {
				endOfSong = true;
				index = mc - 1;
			}

			if (mc == 0 || index < 0) {
				this.currentMarkerX = 0;
				this.currentMarkerY = 0;
				// With no measures, the marker falls back to the top-left corner with the height
				// of one row.
				this.currentMarkerHeight = 60.006f; // One row
				return;
			}

			IMusicViewMeasure info = this.measures[index];
			this.currentMarkerX = info.X + info.CalculatePositionX(endOfSong ? 1 : offset);

			if (this.currentMarkerX < 0) {
				this.currentMarkerX = 0;
			}

			// An x beyond the page width continues on the next measure's row, shifted back by
			// PageWidth and using that measure's Y and Height. At the end of the song, or with no
			// next measure, x stops at the page edge.
			if (this.currentMarkerX > ScoreView.PageWidth) {
				if (endOfSong) {
					this.currentMarkerX = ScoreView.PageWidth;
				} else if (index + 1 < this.measures.Count) {
					this.currentMarkerX -= ScoreView.PageWidth;
					info = this.measures[index + 1];
				} else {
					this.currentMarkerX = ScoreView.PageWidth;
				}
			}

			this.currentMarkerY = info.Y;
			this.currentMarkerHeight = info.Height;
		}

		private void UpdatePlayButton() {
			// The toggle is on while playback is stopped.
			this.playButton.SetToggle(!this.controller.DalnodexPlayer.IsPlaying);

			// So that the Stop button will play a sound
			Sounds.IsEnabled = !this.controller.DalnodexPlayer.IsPlaying;
		}

		private IEnumerator WaitAndResize() {
			// The wait is longer when an open or close callback is assigned: 0.75 s instead of
			// 0.25 s.
			yield return new WaitForSeconds(this.OnOpenOrClose != null ? 0.75f : 0.25f);
			FitToWidth();

			// This allows the metronome to flash and the marker to update next frame
			yield return new WaitForEndOfFrame();
			ScrollIfMarkerOutsideScreen();

			yield return new WaitForEndOfFrame();
			// Large values let auto-scroll begin as soon as playback starts.
			this.timeSinceLastClick = 20;
			this.scrollTimer = 20;

			this.hider.SetActive(false);
		}
	}
}
