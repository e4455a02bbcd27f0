// Stand-in for the host: UnityEngine's ImageConversion (the engine can't be had here).
namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>As Texture2D.LoadImage: the texture takes the size and pixels of the PNG or JPG data.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
    }
}
