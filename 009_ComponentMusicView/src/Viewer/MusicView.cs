/*
 * Draws a song as a horizontally scrolling strip of measures and keeps a playback marker, a loop
 * range and a tempo/key label in step with playback. Show builds the measures, either from one
 * shared score view or from per-measure prototypes, and lays them left to right into content.
 * Playback is read each frame through the driver delegates set by Initialize or SetDriver.
 * OnAudioProcessed counts calls, and LateUpdate interpolates positions into the latency helper
 * before moving the marker, following it with the view, culling and highlighting. Pointer handlers
 * change the scroll offset and velocity that LateUpdate applies, or report a tapped position
 * through Seek. Initialize must run before Show or any looping call, because it creates the
 * measure list, loop and latency helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Component_Gakufu;
using Component_MusicView.Notation;
using Component_MusicView.Songs;
using Component_SongPlayer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Component_MusicView.Viewer {
	public class MusicView : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler, IPointerDownHandler, IPointerUpHandler {
		/// <summary>
		/// Zoom steps that NextZoom cycles through. Initialize starts at index 0 and then advances
		/// once, so the first zoom is 1.5, followed by 1.75, 1.25 and 1.5 again.
		/// </summary>
		private static float[] ZoomLevels = new[] {1.25f, 1.5f, 1.75f};

		/// <summary>
		/// Beats per measure that a driver without a song of its own reports for the cursor.
		/// </summary>
		public static class CursorCorrection {
			public const int Karaoke = 4;
		}

		/// <summary>
		/// Channel last passed to Show, after 0 has been replaced by 4.
		/// </summary>
		public int Channel {
			get { return channel; }
		}

		public MusicViewMode CurrentMode {
			get {
				return currentMode;
			}
			set {
				currentMode = value;
			}
		}

		public long FinalTick;
		public bool ForceMoveCameraToMarker;

		public bool HideKeyName {
			get; set;
		}

		public bool IsInteractive = true;

		public bool IsLooping {
			get {
				return isLooping;
			}
		}

		private long loopEnd;

		public bool IsLoopingAll {
			get { return isLoopingAll; }
			private set {
				isLoopingAll = value;
				loop.SetHandlesVisible(!isLoopingAll);
			}
		}

		public int LineCount {
			get {
				return lineCount;
			}
			private set {
				lineCount = value;
			}
		}

		private long loopStart;
		public int LoopMeasureEnd {
			get {
				return loopMeasureEnd;
			}
		}

		public int LoopMeasureStart {
			get {
				return loopMeasureStart;
			}
		}

		public IList<IMusicViewMeasure> MeasureViews {
			get {
				return measures;
			}
		}

		public MusicFont MusicFont {
			get { return musicFont; }
		}

		public MusicNotationSong Notation {
			get { return notation; }
		}

		/// <summary>
		/// Setting this rebuilds the whole view when a score view is in use, because its note names
		/// are drawn while it loads; otherwise it only updates the existing score measures.
		/// </summary>
		public ScoreNoteNameMode NoteNameMode {
			get {
				return noteNameMode;
			}
			set {
				noteNameMode = value;

				if (isScore) {
					RefreshNotation();
				} else {
					RefreshNoteNames();
				}
			}
		}

		public float Speed {
			set {
				speed = value;
				UpdateTempoLabel();
			}
		}

		/// <summary>
		/// Turns a screen-pixel distance into the content's own scaled units by dividing by both
		/// the canvas scale and contentScale.
		/// </summary>
		public float TouchAdjustmentInner {
			get {
				return 1f / (contentScale * canvasScaler.transform.localScale.x);
			}
		}

		/// <summary>
		/// Turns a screen-pixel distance into units of this view's space, where currentX lives, by
		/// dividing by the canvas scale only.
		/// </summary>
		public float TouchAdjustmentOuter {
			get {
				return 1f / canvasScaler.transform.localScale.x;
			}
		}

		/// <summary>
		/// Setting this recomputes contentScale right away, so measure positions already laid out
		/// are scaled and not rebuilt.
		/// </summary>
		public float Zoom {
			get {
				return scaleAdjustmentForZoom;
			}
			set {
				scaleAdjustmentForZoom = value;
				UpdateScale();
			}
		}

		public ScoreViewMode ScoreViewNoteNameMode {
			get { return ConvertScoreModes(noteNameMode); }
		}

		public ScoreSprites ScoreSprites;
		public TabSprites TabSprites;

		[SerializeField]
		private float decelerationRate = 0.95f;
		[SerializeField]
		private float dragSpeed = 10f;

		[SerializeField]
		private int lineCount = 6;
		[SerializeField]
		private float margin = 60f;
		[SerializeField]
		private float resumeAutoScrollSpeed = 50.0f;
		[SerializeField]
		private float resumeAutoScrollTime = 0.2f;

		public float tapMaxSpeed = 0.5f;
		public Color themeColor;
		public Graphic[] themeGraphics;

		/// <summary>
		/// Scroll speed in units per second. LateUpdate sets it from the drag while dragging and
		/// applies and decays it afterwards to give a fling.
		/// </summary>
		[SerializeField]
		private float velocity;
		/// <summary>
		/// Number of OnAudioProcessed calls not yet used by LateUpdate. It is only changed through
		/// Interlocked, so increments made from another thread are not lost when LateUpdate reads
		/// it and resets it to zero.
		/// </summary>
		private int audioProcessedCount;
		private bool autoScrolling = true;
		private float autoScrollResumeTimer;
		/// <summary>
		/// Copies of the driver delegates taken by BackupDriver, so that RestoreDriver can switch
		/// back after another driver has been set.
		/// </summary>
		private Func<int> backupSourceBeats;
		private Func<bool> backupSourceIsPlaying;
		private Func<float> backupSourcePosition;
		private CanvasScaler canvasScaler;
		private int channel;

		[SerializeField]
		private MusicViewMeasureLyrics chordMeasurePrototype;

		[SerializeField]
		private RectTransform content;
		/// <summary>
		/// Combined canvas, screen and zoom scale applied to content; UpdateScale is the only place
		/// that recomputes it.
		/// </summary>
		private float contentScale = 1f;
		private float currentMarkerX;

		[SerializeField]
		private MusicViewMode currentMode;
		/// <summary>
		/// Running width of the laid-out measures in unscaled content units. Add places each new
		/// measure at this value, and Clear resets it to 0.
		/// </summary>
		private float currentSize;
		/// <summary>
		/// Horizontal offset of content, in scaled units. Dragging, flinging, following the marker
		/// and edge scrolling all change it, and LateUpdate clamps it before applying it.
		/// </summary>
		private float currentX;
		private int currentZoomIndex;
		private bool dragging;
		private float dragOffset;

		[SerializeField]
		private RectTransform dummyLines;

		[SerializeField]
		private AnimationCurve fadeCurve;
		[SerializeField]
		private CanvasGroup faderImage;
		private float defaultScoreViewScale = 0.5f;
		private bool initialized;
		private bool isFading;
		private bool isLooping;
		private bool isLoopingAll;
		private bool isScore;
		private bool isSwing;
		private bool isTablet;
		[SerializeField]
		private Text keySignatureLabel;

		[SerializeField]
		private GameObject largeMarker;
		private float latency;
		private LatencyHelper latencyHelper;
		private MusicViewLoop loop;
		private int loopMeasureEnd;
		private int loopMeasureStart;

		[SerializeField]
		private Transform marker;
		private float markerVelocity;
		private List<IMusicViewMeasure> measures;
		private string metronomeBeat = "q";
		/// <summary>
		/// Flips between 1 and -1 each time SetMarker sees the beat number change, so a metronome
		/// display can swing back and forth.
		/// </summary>
		private int metronomeDirection = 1;

		private float metronomeProgress;

		private bool mouseDown;
		[SerializeField]
		private MusicFont musicFont;

		private MusicNotationSong notation;
		private ScoreNoteNameMode noteNameMode = ScoreNoteNameMode.None;
		/// <summary>
		/// True only when a left press began while the scroll velocity was below tapMaxSpeed and no
		/// drag has started since. OnPointerClick needs it before it seeks.
		/// </summary>
		private bool potencialClick;
		private int previousBeat;
		private IMusicViewMeasure previousHighlightedMeasure;
		private RectTransform rectTransform;

		private ScoreView scoreView;

		[SerializeField]
		private ScoreView scoreViewPrefab;

		private float scaleAdjustmentForCanvas = 1f;
		private float scaleAdjustmentForScreen = 1f;
		private float scaleAdjustmentForZoom = 1f;

		[SerializeField]
		private MusicViewMeasureScore sheetMeasurePrototype;

		[SerializeField]
		private GameObject smallMarker;
		private float speed = 1f;


		/// <summary>
		/// Driver delegates: beats per measure for the marker, whether playback runs, and the
		/// current position. SetMarker reads the position as a 1-based measure number with a
		/// fractional part.
		/// </summary>
		private Func<int> sourceBeats;
		private Func<bool> sourceIsPlaying;

		private Func<float> sourcePosition;

		[SerializeField]
		private MusicViewMeasureTab tabMeasurePrototype;

		[SerializeField]
		private Text tempoLabel;

		private float tempo = 120f;

		private int transpose;

		/// <summary>
		///     If the loop is started/cancelled, as well as start/end.
		///     Isn't actually used to mute/unmute.
		/// </summary>
		public event Action<bool, long, long> Loop;

		public event Action<bool, int, int> LoopMeasure;

		public event Action OnTapped;

		public event Action<long> Seek;

		/// <summary>
		/// Saves the current driver so that a temporary driver can be set and later undone with
		/// RestoreDriver.
		/// </summary>
		public void BackupDriver() {
			backupSourceIsPlaying = sourceIsPlaying;
			backupSourceBeats = sourceBeats;
			backupSourcePosition = sourcePosition;
		}

		/// <summary>
		/// Keeps each themed graphic's own alpha and replaces only its RGB.
		/// </summary>
		public void ChangeColor(Color color) {

			themeColor = color;

			if (themeGraphics != null) {
				foreach (var t in themeGraphics) {
					t.color = new Color(themeColor.r, themeColor.g, themeColor.b, t.color.a);
				}
			}
			if (scoreView != null) {
				scoreView.SecondaryColor = color;
			}
		}

		/// <summary>
		/// Destroys every measure object and shows the placeholder lines instead of the content. If
		/// a score view exists, it is reloaded with no score, which empties it.
		/// </summary>
		public void Clear() {
			currentSize = 0f;

			foreach (var measure in measures) {
				Destroy(measure.GameObject);
			}

			measures.Clear();
			content.gameObject.SetActive(false);
			dummyLines.gameObject.SetActive(true);
			UpdateDummyLinesScale();

			if (scoreView != null) {
				scoreView.Load(musicFont, null, transpose);
			}
		}

		public void CopyLabels(Text otherTempoLabel, Text otherKeySignatureLabel) {
			otherTempoLabel.text = tempoLabel.text;
			otherKeySignatureLabel.text = keySignatureLabel.text;
		}

		public void FocusOnMarker() {
			ForceMarkerUpdate();
			MoveCameraToMarker();
		}

		/// <summary>
		/// Returns null when the position maps to no existing measure, for example when
		/// measureNumber is 0 because the list is empty.
		/// </summary>
		public IMusicViewMeasure GetMeasureAtPosition(float currentRight, out int measureNumber) {
			measureNumber = GetMeasureNumberAtPosition(currentRight);

			var measureIndex = measureNumber - 1;
			var count = measures.Count;

			if (count <= 0 || (measureIndex < 0 || measureIndex >= count)) {
				return null;
			}

			return measures[measureIndex];
		}

		public int GetMetronomeDirection() {
			return metronomeDirection;
		}

		public float GetMetronomeProgress() {
			return metronomeProgress;
		}

		/// <summary>
		/// Runs only once; later calls return at once. It must come before Show, because Show and
		/// LateUpdate use the measure list, loop and latency helper created here.
		/// </summary>
		public void Initialize(bool isTablet, Func<bool> sourceIsPlaying, Func<float> sourcePosition, Func<int> sourceBeats) {
			if (initialized) {
				return;
			}

			rectTransform = GetComponent<RectTransform>();

			this.isTablet = isTablet;

			SetDriver(sourceIsPlaying, sourcePosition, sourceBeats);

			canvasScaler = GetComponentInParent<CanvasScaler>();

			CalculateBaseScale();
			currentZoomIndex = 0;
			NextZoom();

			ChangeColor(themeColor);

			LineCount = 6;
			currentSize = 0f;

			tabMeasurePrototype.gameObject.SetActive(false);
			chordMeasurePrototype.gameObject.SetActive(false);
			sheetMeasurePrototype.gameObject.SetActive(false);

			measures = new List<IMusicViewMeasure>();

			loop = GetComponentInChildren<MusicViewLoop>(true);
			loop.Initialize(this);
			loop.RequestChange += OnLoopOnRequestChange;

			Clear();

			// latency
			int bufferSize, numBuffers;
			// Output latency in seconds is buffer size × buffer count ÷ sample rate. For example,
			// 1024 × 4 ÷ 48000 gives about 0.085 s (85 ms).
			var outputSampleRate = AudioSettings.outputSampleRate;
			AudioSettings.GetDSPBufferSize(out bufferSize, out numBuffers);
			latency = (float)(bufferSize * numBuffers) / outputSampleRate;
			// One step per 4096 samples, limited to 0–16. A 1024-sample buffer gives 4 and a
			// 256-sample buffer gives 16, so with 4 buffers the helper is built with 8 or 20.
			int filterSize = Mathf.Clamp(Mathf.FloorToInt(4096f / bufferSize), 0, 16);
			Debug.Log(bufferSize + " " + numBuffers + " " + filterSize + " " + outputSampleRate + " " + (latency * 1000f) + "ms");
			latencyHelper = new LatencyHelper(numBuffers + filterSize);
			initialized = true;
		}

		/// <summary>
		/// Wraps past the last zoom level back to index 0.
		/// </summary>
		public void NextZoom() {
			currentZoomIndex = (currentZoomIndex + 1) % ZoomLevels.Length;
			Zoom = ZoomLevels[currentZoomIndex];
		}

		/// <summary>
		/// Only counts the call. LateUpdate later turns the count into interpolated positions on
		/// the main thread.
		/// </summary>
		public void OnAudioProcessed() {
			Interlocked.Increment(ref audioProcessedCount);
		}

		public void OnBeginDrag(PointerEventData eventData) {
			if (!IsInteractive) {
				return;
			}

			if (eventData.button == PointerEventData.InputButton.Left) {
				dragging = true;
				potencialClick = false;
				autoScrolling = false;
			}
		}

		public void OnDrag(PointerEventData eventData) {
			if (!IsInteractive) {
				return;
			}

			if (eventData.button == PointerEventData.InputButton.Left) {
				// Converts the pointer delta from screen pixels to view units, so the content
				// follows the finger at any canvas scale.
				dragOffset = eventData.delta.x * TouchAdjustmentOuter;
				// Clamp done in the LateUpdate
				currentX += dragOffset;
			}
		}

		public void OnEndDrag(PointerEventData eventData) {
			if (!IsInteractive) {
				return;
			}

			if (eventData.button == PointerEventData.InputButton.Left) {
				dragging = false;
			}
		}

		/// <summary>
		/// Called at press time, before any drag. A press on content that is still flinging fast
		/// only stops it and is not treated as a tap; velocity is zeroed in both cases.
		/// </summary>
		public void OnInitializePotentialDrag(PointerEventData eventData) {
			if (!IsInteractive) {
				return;
			}

			if (eventData.button == PointerEventData.InputButton.Left) {
				potencialClick = Mathf.Abs(velocity) < tapMaxSpeed;
				velocity = 0f;
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (!IsInteractive) {
				return;
			}

			if (eventData.button != PointerEventData.InputButton.Left) {
				return;
			}

			if (potencialClick) {
				Vector2 localPosition;
				// A null camera is passed, which maps the screen point for an overlay canvas.
				RectTransformUtility.ScreenPointToLocalPointInRectangle(content, eventData.position, null, out localPosition);
				var posX = localPosition.x;
				for (var i = 0; i < measures.Count; i++) {
					var measure = measures[i];

					// Si esta medida esta justo en esa posicion
					if (measure.X <= posX && measure.X + measure.Width > posX) {
						// Sacamos la posición del tick de esta medida
						var measureTickStart = notation.Song.GetMeasureStart(i + 1);
						var measureTickEnd = notation.Song.GetMeasureEnd(i + 1);

						// Y la nueva posición se vale de, posición dentro de la medida + posición de la medida + ticks de la medida
						var dis = posX - measure.X;
						if (Seek != null) {
							// Tick = measure start + fraction × measure length. For a measure
							// spanning ticks 1920–3839 tapped halfway, this is 1920 + 0.5 × 1920 =
							// 2880.
							Seek((long)(measureTickStart + (measure.GetDisplacementInMeasure(dis) * (measureTickEnd - measureTickStart + 1))));
						}
						if (OnTapped != null) {
							OnTapped();
						}

						break;
					}
				}
			}

			potencialClick = false;
		}

		public void OnPointerDown(PointerEventData eventData) {
			if (!IsInteractive) {
				return;
			}

			mouseDown = true;
		}

		public void OnPointerUp(PointerEventData eventData) {
			if (!IsInteractive) {
				return;
			}

			mouseDown = false;
			// Auto-scrolling resumes only after this delay has run out in LateUpdate.
			autoScrollResumeTimer = resumeAutoScrollTime;
		}

		public void RestoreDriver() {
			sourceIsPlaying = backupSourceIsPlaying;
			sourceBeats = backupSourceBeats;
			sourcePosition = backupSourcePosition;
		}

		public void ResumeAutoScroll() {
			autoScrolling = true;
		}

		public void SetDriver(Func<bool> sourceIsPlaying, Func<float> sourcePosition, Func<int> sourceBeats) {
			this.sourceIsPlaying = sourceIsPlaying;
			this.sourceBeats = sourceBeats;
			this.sourcePosition = sourcePosition;
		}

		public void SetLeftMargin(float value) {
			rectTransform.anchoredPosition = new Vector2(value, rectTransform.anchoredPosition.y);
		}

		public void SetNotation(MusicNotationSong notation) {
			this.notation = notation;
		}

		public void SetTranspose(int value) {
			transpose = value;
			RefreshNotation();
		}

		public void SetVerticalPosition(float value) {
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, value);
		}

		/// <summary>
		/// Rebuilds the whole view for the given channel from the current notation and mode; the
		/// mode and notation must be set before calling it. Without a notation or song, only the
		/// placeholder lines stay visible.
		/// </summary>
		public void Show(int channel) {
			Clear();

			CalculateBaseScale();

			if (channel == 0) {
				channel = 4;
			}

			this.channel = channel;
			smallMarker.gameObject.SetActive(currentMode == MusicViewMode.Lyrics);
			largeMarker.gameObject.SetActive(currentMode != MusicViewMode.Lyrics);

			// Staff line count: 5 for score modes, 4 for bass tab and 6 otherwise.
			// UpdateContentHeight uses it right after this.
			if (MusicViewModeHelper.IsScore(currentMode)) {
				LineCount = 5;
			} else if (currentMode == MusicViewMode.GuitarTab) {
				LineCount = 6;
			} else if (currentMode == MusicViewMode.BassTab) {
				LineCount = 4;
			} else {
				LineCount = 6;
			}

			UpdateContentHeight();

			isSwing = false;
			isScore = false;

			if (notation != null && notation.Song != null) {
				dummyLines.gameObject.SetActive(false);
				content.gameObject.SetActive(true);

				ScoreData score = null;

				if (MusicViewModeHelper.IsScore(currentMode)) {
					score = notation.GetScore(this.channel);
				} else if (MusicViewModeHelper.IsTab(currentMode)) {
					score = notation.GetTab(this.channel);
				}

				isScore = score != null;

				if (isScore) {
					// The score view is created once and reused across calls to Show, so its
					// original scale is recorded only the first time.
					if (scoreView == null) {
						scoreView = Instantiate(scoreViewPrefab, content);
						scoreView.transform.SetSiblingIndex(3);
						scoreView.SecondaryColor = themeColor;
						defaultScoreViewScale = scoreView.transform.localScale.x;
					}

					// Multi-staff scores are drawn smaller than single-staff ones, relative to the
					// prefab's own scale.
					scoreView.transform.localScale = Vector2.one * defaultScoreViewScale * (score.Staves.Count > 1 ? 0.856531f : 1f);
					var scm = ConvertScoreModes(noteNameMode);
					scoreView.Load(musicFont, score, transpose, scm);
					var totalWidth = 0f;

					// Each measure inside the shared score view is wrapped so that culling,
					// highlighting and hit tests treat it like a standalone measure.
					foreach (var measureView in scoreView.Measures) {
						var measure = new GakufuMeasureAdapter(measureView);
						measures.Add(measure);
						totalWidth += measure.Width;
					}

					// Height is at least 32 units even when the score view reports less.
					var contentHeight = scoreView.GetComponent<RectTransform>().sizeDelta.y * scoreView.transform.localScale.y;
					contentHeight = Mathf.Max(contentHeight, 32);

					content.sizeDelta = new Vector2(totalWidth, contentHeight);
					currentSize = totalWidth;
					isSwing = score.IsSwing;
				} else {
					MusicViewMeasure previous = null;

					// Modes with no prototype make Add return null. Those measures are skipped,
					// and the NextMeasure chain links only the measures that were added.
					foreach (var measure in notation.Song.Measures) {
						var added = Add(notation, previous, measure, this.channel);

						if (added == null) {
							continue;
						}

						if (previous != null) {
							previous.NextMeasure = added;
						}

						previous = added;
					}

					RefreshNoteNames();
				}

				// Reads the song's last measure, so it expects the song to contain at least one
				// measure.
				FinalTick = notation.Song.Measures[notation.Song.Measures.Count - 1].EndTick;

				tempo = notation.Song.tempoAtStart;
				metronomeBeat = "q";

				// A score's metronome mark replaces the start tempo and the beat symbol when it
				// parses. For example, "q = 96" gives beat "q" and tempo 96.
				if (isScore) {
					if (!string.IsNullOrEmpty(scoreView.MetronomeMark)) {
						string beat;
						if (ParseMetronomeBeat(scoreView.MetronomeMark, out beat)) {
							metronomeBeat = beat;
						}

						float loadedTempo;
						if (ParseMetronomeTempo(scoreView.MetronomeMark, out loadedTempo)) {
							tempo = loadedTempo;
						}
					}
				}
				UpdateTempoLabel();

				var ks = string.Empty;

				// No key name is shown for channel 10 or when HideKeyName is set. Capo and swing
				// lines can still be added.
				if (!HideKeyName && channel != 10) {
					if (isScore) {
						ks = score.GetMainKeySignatureName(transpose);
					} else {
						ks += KeySignature.Transpose(notation.Song.GetKeySignatureAt(0), transpose).ToString();
					}
				}

				if (MusicViewModeHelper.IsTab(currentMode)) {
					var capo = GetCapo(notation.GetTabTranspose(channel));
					if (capo != 0) {
						ks += "\nCapo on fret " + capo;
					}
				}

				if (isSwing) {
					ks += "\nSwing feel";
				}

				// Trim removes the leading line break when no key name came before the capo or
				// swing text.
				keySignatureLabel.text = ks.Trim();
			}

			// Puts the loop overlay in front of the newly added measures.
			loop.transform.SetAsLastSibling();
			FocusOnMarker();

			// Measure positions may have changed, so an active loop is redrawn at once over the
			// new layout.
			if (isLooping) {
				UpdateLoop(loopMeasureStart, loopMeasureEnd, true);
			}
		}

		public void StartLoopingAll() {
			if (notation == null) {
				return;
			}

			isLooping = true;
			IsLoopingAll = true;

			// The loop covers measure 1 through the notation's Count.
			UpdateLoop(1, notation.Count, false);
		}

		public void StartLoopingMeasure() {
			if (notation == null) {
				return;
			}

			isLooping = true;
			IsLoopingAll = false;

			// The latency helper's value, truncated, gives the current 1-based measure.
			var measure = (int)latencyHelper.Get();
			measure = Mathf.Clamp(measure, 1, measures.Count);

			UpdateLoop(measure, measure, false);
		}

		public void Stop() {
			velocity = 0f;
			ForceMarkerUpdate();
			FocusOnMarker();
		}

		public void StopLooping() {
			if (notation == null) {
				return;
			}

			isLooping = false;
			IsLoopingAll = false;

			loop.Hide();

			if (Loop != null) {
				Loop(false, 0, 0);
			}
		}

		public void UpdateContentHeight() {
			if (MusicViewModeHelper.IsScore(currentMode)) {
				// The score height is 15 units per gap between staff lines, with at least 4 lines:
				// 5 lines give 60 units. Other modes use a fixed 100.
				content.sizeDelta = new Vector2(content.sizeDelta.x, 15 * (Mathf.Max(lineCount, 4) - 1));
			} else {
				content.sizeDelta = new Vector2(content.sizeDelta.x, 100);
			}
		}

		public void UpdateResolution() {
			CalculateBaseScale();
		}

		public void ZeroVelocity() {
			velocity = 0f;
		}

		private static ScoreViewMode ConvertScoreModes(ScoreNoteNameMode noteNameMode) {
			switch (noteNameMode) {
				case ScoreNoteNameMode.None:
					return ScoreViewMode.Notes;
				case ScoreNoteNameMode.Western:
					return ScoreViewMode.WesternChordNames;
			}

			return ScoreViewMode.JapaneseChordNames;
		}

		/// <summary>
		/// Wraps the transpose into the range 0–12 and returns 12 minus that, modulo 12. For
		/// example, -3 becomes 9 and then 3, 5 gives 7, and 0 or 12 give 0.
		/// </summary>
		private static int GetCapo(int transpose) {
			var capo = transpose;

			while (capo < 0) {
				capo += 12;
			}

			while (capo > 12) {
				capo -= 12;
			}

			capo = (12 - capo) % 12;

			return capo;
		}

		/// <summary>
		/// The endpoints count as overlapping, so intervals that only touch still overlap.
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

		/// <summary>
		/// Takes everything before the first '=' and trims it. It fails when there is no '=' or
		/// when the result is empty.
		/// </summary>
		private static bool ParseMetronomeBeat(string metronomeText, out string metronomeBeat) {
			metronomeBeat = null;

			try {
				var idx = metronomeText.IndexOf('=');

				if (idx == -1) {
					return false;
				}
				metronomeBeat = metronomeText.Substring(0, idx).Trim();

			} catch {
				return false;
			}

			return !string.IsNullOrEmpty(metronomeBeat);
		}

		/// <summary>
		/// Parses everything after the first '='. Any exception from parsing is turned into a false
		/// result.
		/// </summary>
		private static bool ParseMetronomeTempo(string metronomeText, out float tempo) {
			tempo = 0f;

			try {
				var idx = metronomeText.IndexOf('=');

				if (idx == -1) {
					return false;
				}

				tempo = float.Parse(metronomeText.Substring(idx + 1));

			} catch {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Creates one measure from the prototype for the current mode and places it at
		/// currentSize. It returns null for modes without a prototype.
		/// </summary>
		private MusicViewMeasure Add(MusicNotationSong notation, MusicViewMeasure previousMeasure, MidiSongMeasure measureData, int channel) {
			GameObject measure = null;
			if (currentMode == MusicViewMode.Lyrics) {
				measure = Instantiate(chordMeasurePrototype.gameObject);
			} else if (MusicViewModeHelper.IsScore(currentMode)) {
				measure = Instantiate(sheetMeasurePrototype.gameObject);
			} else if (MusicViewModeHelper.IsTab(currentMode)) {
				measure = Instantiate(tabMeasurePrototype.gameObject);
			} else {
				return null;
			}

			if (measure == null) {
				return null;
			}

			// The total transpose adds the user's transpose, an offset of 12 for transposed score
			// modes, and the channel's tab transpose in tab modes.
			var transpose = MusicViewModeHelper.IsTransposedScore(currentMode) ? 12 : 0;
			var capo = MusicViewModeHelper.IsTab(currentMode) ? notation.GetTabTranspose(channel) : 0;
			var isBass = MusicViewModeHelper.IsBass(currentMode);

			var musicViewMeasure = measure.GetComponent<MusicViewMeasure>();
			measure.gameObject.SetActive(true);
			measure.transform.SetParent(content.transform, false);
			// The measure's Initialize returns the width it takes, which advances the layout
			// position for the next measure.
			currentSize += musicViewMeasure.Initialize(this, previousMeasure, currentSize, notation, measureData.MeasureNumber, channel, this.transpose + transpose + capo, TouchAdjustmentOuter, isBass, transpose == 12);
			content.sizeDelta = new Vector2(currentSize, content.sizeDelta.y);
			measures.Add(musicViewMeasure);

			return musicViewMeasure;
		}

		/// <summary>
		/// Resets the canvas and screen factors and recomputes them only when a canvas scaler is
		/// found. UpdateScale runs on every path so that contentScale stays current.
		/// </summary>
		private void CalculateBaseScale() {
			scaleAdjustmentForCanvas = 1f;
			scaleAdjustmentForScreen = 1f;

			if (canvasScaler == null) {
				UpdateScale();
				return;
			}

			if (canvasScaler.GetComponent<RectTransform>() == null) {
				UpdateScale();
				return;
			}

			var maxResolution = Mathf.Max(Screen.width, Screen.height);
			var minResolution = Mathf.Min(Screen.width, Screen.height);

			// The factor shrinks as the screen gets wider than the reference aspect. On a
			// 2000×1000 screen the aspect is 2, so the factor is about 0.889.
			if (canvasScaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize) {
				var aspect = (float)maxResolution / minResolution;
				const float referenceAspect = 1.7786666f;
				scaleAdjustmentForCanvas = referenceAspect / aspect;
			}

			if (isTablet) {
				scaleAdjustmentForScreen *= 0.8f;
			}

			UpdateScale();
		}

		/// <summary>
		/// Clamps the index used for the x position into the range of existing measures, but passes
		/// the measure number itself unchanged to the song for the tick. An empty view yields tick
		/// 0 and x 0.
		/// </summary>
		private void CalculateMeasureTickAndPosition(int measure, bool start, out long tick, out float x) {
			var count = MeasureViews.Count;

			if (count == 0) {
				tick = 0;
				x = 0;
				return;
			}

			var measureIndex = measure - 1;

			if (measureIndex < 0) {
				measureIndex = 0;
			}
			if (measureIndex >= count) {
				measureIndex = count - 1;
			}

			// A loop start uses the measure's left edge and first tick; a loop end uses its right
			// edge and last tick.
			if (start) {
				tick = notation.Song.GetMeasureStart(measure);
				x = MeasureViews[measureIndex].X;
			} else {
				tick = notation.Song.GetMeasureEnd(measure);
				x = MeasureViews[measureIndex].X + MeasureViews[measureIndex].Width;
			}
		}

		/// <summary>
		/// Returns -1 or +1 when the mouse is in the left or right 15% of the screen, and 0
		/// otherwise. t grows toward the edge: on a 1000-pixel screen a mouse at x = 30 gives -1
		/// and t = 0.8.
		/// </summary>
		private int CheckMouseOnScreenBorders(out float t) {
			var direction = 0;
			t = 0;
			var scrollZone = 0.15f;
			var mousePos = Input.mousePosition.x;
			var width = Screen.width;
			var scrollWidth = width * scrollZone;

			if (mousePos < scrollWidth) {
				direction = -1;
				t = 1f - Mathf.Clamp01(mousePos / scrollWidth);
			} else if (mousePos > (width - scrollWidth)) {
				direction = +1;
				t = Mathf.Clamp01((mousePos - (width - scrollWidth)) / scrollWidth);
			}

			return direction;
		}

		/// <summary>
		/// Works in unscaled content units. With currentX -300, scale 1.5 and view width 900, the
		/// window is 200–800, and measures overlapping 200–1100 stay visible.
		/// </summary>
		private void DoCulling() {
			var left = -currentX / contentScale;
			var width = rectTransform.rect.width / contentScale;

			var right = left + width;

			// Allow half of the width to be rendered ahead of time
			var expand = (right - left) * 0.5f;

			var count = measures.Count;

			for (var i = 0; i < count; i++) {
				var measure = measures[i];
				var mS = measure.X;
				var mE = mS + measure.Width + measure.ExtraWidth;

				var overlap = Overlap(left, right + expand, mS, mE);
				measure.SetVisible(overlap);
			}
		}

		/// <summary>
		/// Measures before the current one get 1.1, measures after it get -0.1, and the current one
		/// gets its fractional progress. The others are repainted only when the current measure
		/// changes from an earlier one.
		/// </summary>
		private void DoHighlighting() {
			if (!initialized)
				return;

			var measureIndex = (int) latencyHelper.Get() - 1;

			if (measureIndex < 0 || measureIndex >= MeasureViews.Count)
				return;

			var measure = MeasureViews[measureIndex];
			if (measure != previousHighlightedMeasure && previousHighlightedMeasure != null)
			{
				for (var i = 0; i < MeasureViews.Count; i++)
				{
					if (i < measureIndex)
					{
						MeasureViews[i].ChangeHighlight(1.1f);
					}
					else if (i > measureIndex)
					{
						MeasureViews[i].ChangeHighlight(-0.1f);
					}
				}
			}
			var delay = latencyHelper.Get();
			// The fractional part of the latency-helper value gives progress through the measure,
			// from 0 to 1.
			measure.ChangeHighlight(delay - (int) delay);

			previousHighlightedMeasure = measure;
		}

		/// <summary>
		/// Starts the timer from the current alpha, so a fade started halfway through continues
		/// from there. Fading in drives the fader's alpha toward the curve's value at 0, and fading
		/// out toward its value at 1.
		/// </summary>
		private IEnumerator FadeAnimation(bool fadeIn, float duration, Action callback) {
			var timer = (fadeIn ? 1f - faderImage.alpha : faderImage.alpha) * duration;
			yield return null;

			while (timer < duration) {
				var t = timer / duration;
				var alpha = fadeIn ? 1f - t : t;
				faderImage.alpha = fadeCurve.Evaluate(alpha);

				timer += Time.deltaTime;
				yield return null;
			}

			faderImage.alpha = fadeCurve.Evaluate(fadeIn ? 0f : 1f);
			yield return null;

			if (callback != null) {
				callback();
				yield return new WaitForSeconds(0.1f);
			}
		}

		/// <summary>
		/// Loads the source's current position into the latency helper and moves the marker from
		/// it, so the marker jumps right away instead of waiting for LateUpdate.
		/// </summary>
		private void ForceMarkerUpdate() {
			if (!initialized) {
				return;
			}

			latencyHelper.Set(sourcePosition());
			SetMarker(latencyHelper.Get(), sourceBeats());
		}

		/// <summary>
		/// Adds up measure widths from 0 and returns the first 1-based measure whose right edge is
		/// past the position. With widths 200 and 300, position 250 gives measure 2, and so does
		/// exactly 200.
		/// </summary>
		private int GetMeasureNumberAtPosition(float currentRight) {
			if (currentRight <= 0f) {
				return 1;
			}

			if (currentRight > content.rect.width) {
				return measures.Count;
			}

			var accum = 0f;

			for (var i = 0; i < measures.Count; i++) {
				accum += measures[i].Width;

				if (accum > currentRight) {
					return i + 1;
				}
			}

			return measures.Count;
		}

		/// <summary>
		/// The order matters here. Velocity is applied, then pending audio positions are
		/// interpolated, the marker is set, the view may follow it, currentX is clamped, edge
		/// scrolling runs for loop handles, and finally the transforms, culling and highlighting
		/// are updated.
		/// </summary>
		private void LateUpdate() {
			if (!initialized) {
				return;
			}

			var deltaTime = Time.unscaledDeltaTime;

			if (!dragging) {
				// The decay is per second, independent of frame rate: velocity is multiplied by
				// 0.95 for each second, so about 0.99915 per frame at 60 fps.
				velocity *= Mathf.Pow(decelerationRate, deltaTime);

				if (Mathf.Abs(velocity) < 1) {
					velocity = 0;
				}

				currentX += (velocity * deltaTime);
			}

			// Auto-follow resumes only once the pointer is up, the fling has slowed below
			// resumeAutoScrollSpeed and resumeAutoScrollTime has run out.
			if (!mouseDown && !autoScrolling && Mathf.Abs(velocity) < resumeAutoScrollSpeed) {
				autoScrollResumeTimer -= deltaTime;

				if (autoScrollResumeTimer < 0f) {
					autoScrolling = true;
				}
			}

			// Latency Compensation
			var audioProcessedCopy = Interlocked.Exchange(ref audioProcessedCount, 0);
			// The pending count is read and reset in one atomic step.
			if (audioProcessedCopy > 0) {
				// Time is given by the sequencer since last samples, we need it
				// to interpolate between ticks
				var currentTick = sourcePosition();

				// Receive all the time ticks since last check
				var lastTick = latencyHelper.Latest();
				// The gap since the last stored value is spread evenly across the pending calls.
				// With last 10, current 16 and 3 calls, the values 12, 14 and 16 are added.
				var tickDelta = (currentTick - lastTick) / audioProcessedCopy;

				// Interpolate ticks
				var interpolatedTick = lastTick;
				while (audioProcessedCopy-- > 0) {
					interpolatedTick += tickDelta;
					latencyHelper.Add(interpolatedTick);
				}
			}

			SetMarker(latencyHelper.Get(), sourceBeats());

			// The view follows the marker while auto-scroll is on and playback runs, or at any
			// time when ForceMoveCameraToMarker is set.
			var moveCameraAgain = (autoScrolling && (sourceIsPlaying())) || ForceMoveCameraToMarker;

			if (moveCameraAgain) {
				MoveCameraToMarker();
			}

			// currentX is clamped between min(margin, maxLeft) and margin. With view 1000, scaled
			// content 4500, margin 60 and anchor 0, maxLeft is -3560. Content narrower than the
			// view stays locked at margin.
			var maxLeft = rectTransform.rect.width - (currentSize * contentScale) - margin - rectTransform.anchoredPosition.x;
			currentX = Mathf.Clamp(currentX, Mathf.Min(margin, maxLeft), margin);

			// While a loop handle is dragged near a screen edge, the content scrolls in that
			// direction. The handle is moved by the same amount, so it stays under the pointer.
			if (!dragging && !moveCameraAgain && loop.IsDragging) {
				float t;
				var action = CheckMouseOnScreenBorders(out t);

				if (action != 0) {
					t = Mathf.SmoothStep(0f, 1f, t);

					var vel = Screen.width * TouchAdjustmentOuter * 1f;
					var oldCurrentX = currentX;

					// A -1 direction (left edge) raises currentX, which shows earlier measures.
					// The speed is up to one screen width per second at the very edge.
					currentX += vel * -action * t * deltaTime;
					currentX = Mathf.Clamp(currentX, Mathf.Min(margin, maxLeft), margin);

					var scrolled = oldCurrentX - currentX;

					if (!Mathf.Approximately(scrolled, 0f)) {
						loop.ForceDraggingHandleToMove(scrolled);
					}
				}
			}

			// The last drag delta is saved as velocity, so releasing the drag continues as a
			// fling.
			if (dragging) {
				velocity = dragOffset * dragSpeed;
			}

			content.localPosition = new Vector3(currentX, content.localPosition.y, content.localPosition.z);
			marker.transform.localPosition = new Vector3(currentMarkerX, marker.transform.localPosition.y, marker.transform.localPosition.z);

			DoCulling();
			DoHighlighting();
		}

		/// <summary>
		/// While the marker is in the first half of the view, the content stays at margin. Between
		/// half and full width it blends toward keeping the marker one third in from the left, and
		/// beyond that it holds it there. With width 900 and marker at 600, t is 1/3 and currentX
		/// is -60 before scaling.
		/// </summary>
		private void MoveCameraToMarker() {
			var rectWidth = rectTransform.rect.width / contentScale - rectTransform.anchoredPosition.x;
			var oneThird = rectWidth / 3f;
			var halfWidth = rectWidth / 2f;

			if (currentMarkerX < halfWidth) {
				currentX = margin;
			} else if (currentMarkerX < rectWidth) {
				var t = (currentMarkerX - halfWidth) / halfWidth;

				currentX = Mathf.Lerp(margin, -currentMarkerX + oneThird, t);
			} else {
				currentX = -currentMarkerX + oneThird;
			}

			currentX *= contentScale;
		}

		/// <summary>
		/// Moves only the handle that was dragged. A change that would put the start after the end
		/// is ignored, while a one-measure loop is allowed.
		/// </summary>
		private void OnLoopOnRequestChange(MusicViewLoop.Direction direction, int measure) {
			if (!isLooping) {
				return;
			}

			var newStart = loopMeasureStart;
			var newEnd = loopMeasureEnd;

			if (direction == MusicViewLoop.Direction.Start) {
				newStart = measure;
			} else {
				newEnd = measure;
			}

			if (newStart > newEnd) {
				return;
			}

			UpdateLoop(newStart, newEnd, false);
		}

		/// <summary>
		/// Does nothing until a notation has been set; otherwise it rebuilds the view for the same
		/// channel.
		/// </summary>
		private void RefreshNotation() {
			if (notation != null) {
				Show(channel);
			}
		}

		private void RefreshNoteNames() {
			foreach (var ms in measures) {
				var ms2 = ms as MusicViewMeasureScore;
				if (ms2 != null) {
					ms2.SetNoteNameMode(noteNameMode);
				}
			}
		}

		/// <summary>
		/// Splits the position into a measure and a fraction. For 3.75 with 4 beats, the measure is
		/// 3 (index 2), 75% through it, at the start of beat 3, with metronome progress 0.
		/// </summary>
		private void SetMarker(float displacement, int beats) {
			var i = Mathf.FloorToInt(displacement);
			var r = displacement - i;
			i--; // measure starts at 1

			var measureCount = measures.Count;

			var beatPosition = r * beats;
			var beat = (int)beatPosition;
			metronomeProgress = beatPosition - beat;

			// The direction flips only when the beat number changes, so repeated frames inside one
			// beat keep the same swing.
			if (beat != previousBeat) {
				metronomeDirection *= -1;
			}

			previousBeat = beat;

			if (i < 0) {
				i = 0;
			}

			var measureEnd = false;

			// A position past the last measure puts the marker at the last measure's right edge.
			// The marker stays within 0 and the content width.
			if (i > measureCount - 1) {
				measureEnd = true;
				i = measureCount - 1;
			}

			if (measureCount == 0 || i < 0) {
				currentMarkerX = 0f;
			} else {
				var measureData = measures[i];
				currentMarkerX = Mathf.Clamp(measureData.X + measureData.CalculatePositionX(measureEnd ? 1f : r), 0f, content.rect.width);
			}
		}

		private void SetMarkerAndLoopHeight(float height) {
		}

		/// <summary>
		/// The placeholder lines span the longer side of the view minus 46 units on each side. The
		/// width is divided by contentScale, so after scaling it covers that span: 1920 wide at
		/// scale 1.5 gives 1218.67.
		/// </summary>
		private void UpdateDummyLinesScale() {
			dummyLines.localScale = new Vector3(contentScale, contentScale, contentScale);

			const float margin = 46f;
			var width = Mathf.Max(rectTransform.rect.width, rectTransform.rect.height) - margin - margin;
			dummyLines.sizeDelta = new Vector2(width / contentScale, dummyLines.sizeDelta.y);
		}

		/// <summary>
		/// Stores the measure range, converts it to ticks and x positions, and draws the loop. It
		/// raises Loop with the tick range and LoopMeasure with the 1-based measures.
		/// </summary>
		private void UpdateLoop(int measureStart, int measureEnd, bool instant) {
			loopMeasureStart = measureStart;
			loopMeasureEnd = measureEnd;

			long tickStart;
			float startX;
			CalculateMeasureTickAndPosition(measureStart, true, out tickStart, out startX);

			long tickEnd;
			float endX;
			CalculateMeasureTickAndPosition(measureEnd, false, out tickEnd, out endX);

			loop.Show(startX, endX, instant);

			if (Loop != null) {
				Loop(true, tickStart, tickEnd);
			}

			if (LoopMeasure != null) {
				LoopMeasure(true, loopMeasureStart, loopMeasureEnd);
			}
		}

		/// <summary>
		/// Both content and the placeholder lines are rescaled, so they stay the same size as each
		/// other.
		/// </summary>
		private void UpdateScale() {
			contentScale = scaleAdjustmentForCanvas * scaleAdjustmentForScreen * scaleAdjustmentForZoom;

			content.localScale = new Vector3(contentScale, contentScale, contentScale);
			UpdateDummyLinesScale();
		}

		/// <summary>
		/// Shows the tempo scaled by the playback speed and rounded. Tempo 120 at speed 0.75 gives
		/// "q =90".
		/// </summary>
		private void UpdateTempoLabel() {
			var displayedTempo = Mathf.RoundToInt(tempo * speed);
			tempoLabel.text = metronomeBeat + " =" + displayedTempo;
		}
	}
}
