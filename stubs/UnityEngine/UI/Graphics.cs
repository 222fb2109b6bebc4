// Stand-in of Unity's uGUI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image, RawImage, Text,
// VertexHelper, CanvasScaler. State only: nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Material defaultMaterial => null;
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>
        /// The dirty calls do nothing in this stub, whereas Unity queues the graphic for a layout,
        /// vertex or material rebuild of its canvas.
        /// </summary>
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }

        /// <summary>Builds the mesh once into a helper; nothing is drawn.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        /// <summary>
        /// Gives true for any point while the component is active and enabled; Unity's
        /// Graphic.Raycast also asks the ICanvasRaycastFilter components on it and its parents,
        /// such as masks and canvas groups, whether the point counts.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled;

        // Fades finish at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var c = targetColor;
            if (!useAlpha) c.a = color.a;
            color = c;
        }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var c = color;
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            color = c;
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = color;
            c.a = alpha;
            color = c;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;
        [System.NonSerialized] private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } }
        }
        public Sprite overrideSprite { get => activeSprite; set => m_OverrideSprite = value; }
        protected Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
        public Type type { get => m_Type; set => m_Type = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get => m_FillClockwise; set => m_FillClockwise = value; }
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
        public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
        public bool useLegacyMeshGeneration { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;

        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null || rectTransform == null) return;
            // Copies the sprite rect in pixels as is, whereas Unity divides it by the image's
            // pixels per unit, so the sizes differ unless that ratio is 1.
            rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }

        /// <summary>
        /// Always true here, whereas Unity rejects points where the sprite's alpha is below
        /// alphaHitTestMinimumThreshold when that threshold is above zero.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get => m_Texture; set { if (m_Texture != value) { m_Texture = value; SetAllDirty(); } } }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
        public override Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null) return;
            rectTransform.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
        }
    }

    /// <summary>Legacy text: holds the string; preferred sizes are estimated from its length.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        public virtual string text
        {
            get => m_Text;
            set { var v = value ?? string.Empty; if (m_Text != v) { m_Text = v; SetVerticesDirty(); } }
        }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public virtual float preferredWidth => TextMetrics.Width(m_Text, m_FontSize);
        public virtual float preferredHeight => TextMetrics.Height(m_Text, m_FontSize, rectTransform != null ? rectTransform.rect.width : 0f);
    }

    /// <summary>Rough text measure shared by the text stand-ins: a glyph is ~0.55 em wide, a line 1.2 em high.</summary>
    internal static class TextMetrics
    {
        public static string Plain(string s) => s == null ? string.Empty : System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "");
        public static float Width(string s, float size)
        {
            float max = 0;
            foreach (var line in Plain(s).Split('\n')) max = Mathf.Max(max, line.Length * size * 0.55f);
            return max;
        }
        public static float Height(string s, float size, float wrapWidth)
        {
            int lines = 0;
            foreach (var line in Plain(s).Split('\n'))
            {
                float w = line.Length * size * 0.55f;
                lines += wrapWidth > 0 && w > wrapWidth ? Mathf.CeilToInt(w / wrapWidth) : 1;
            }
            return lines * size * 1.2f;
        }
    }

    /// <summary>Collects vertices and triangles that a graphic would draw.</summary>
    public class VertexHelper : System.IDisposable
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector2> m_Uvs = new List<Vector2>();
        private readonly List<int> m_Indices = new List<int>();
        public int currentVertCount => m_Positions.Count;
        public int currentIndexCount => m_Indices.Count;
        public void Clear() { m_Positions.Clear(); m_Colors.Clear(); m_Uvs.Clear(); m_Indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { m_Positions.Add(position); m_Colors.Add(color); m_Uvs.Add(uv0); }
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
        public void Dispose() => Clear();
    }

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Holds settings only: nothing here sets a canvas scale factor, while Unity's CanvasScaler
        /// updates the canvas from these values each frame.
        /// </summary>
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] private float m_MatchWidthOrHeight;
        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
        public float referencePixelsPerUnit { get; set; } = 100f;
    }
}
