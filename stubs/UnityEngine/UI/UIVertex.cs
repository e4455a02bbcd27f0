// Stand-in for the host: UnityEngine.UI's UIVertex (the engine can't be had here).
namespace UnityEngine.UI
{
    public partial struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;

        // At the origin, white, no texture coordinate.
        public static UIVertex simpleVert => new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero };
    }
}
