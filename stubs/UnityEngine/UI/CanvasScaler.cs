// Stand-in for UnityEngine.UI.CanvasScaler: each Update sets its canvas's scale factor, either the constant one (scaleFactor) or the
// one that fits the reference resolution to the screen (width, height or a logarithmic mix, matchWidthOrHeight).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  [RequireComponent(typeof(Canvas))]
  [ExecuteInEditMode]
  [DisallowMultipleComponent]
  public class CanvasScaler : UIBehaviour
  {
    public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

    [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
    [SerializeField] protected float m_ScaleFactor = 1f;
    [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
    [Range(0f, 1f)] [SerializeField] protected float m_MatchWidthOrHeight;

    protected CanvasScaler() { }

    public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
    public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }

    protected override void OnEnable()
    {
      base.OnEnable();
      Handle();
    }

    protected virtual void Update() => Handle();

    protected virtual void Handle()
    {
      var canvas = GetComponent<Canvas>();
      if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
      var factor = m_ScaleFactor;
      // Only ScaleWithScreenSize is worked out; ConstantPhysicalSize falls back to scaleFactor
      // here, unlike Unity, which derives that factor from the screen's DPI.
      if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_ReferenceResolution.x > 0f && m_ReferenceResolution.y > 0f)
      {
        var logWidth = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2f);
        var logHeight = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2f);
        factor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
      }
      if (canvas.scaleFactor != factor) canvas.scaleFactor = factor;
    }
  }
}
