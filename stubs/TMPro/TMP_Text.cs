// Stand-in for the host: TextMeshPro's TMP_Text (the engine's text package can't be had here).
namespace TMPro
{
    // A data holder: the text and how it is set are kept; no glyphs are laid out or drawn.
    public partial class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;

        // Text has no quad of its own: its mesh is the glyphs, which the stand-in does not build.
        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh) => vh.Clear();
    }
}
