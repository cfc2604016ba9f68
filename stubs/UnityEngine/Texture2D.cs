// Stand-in for the Unity engine: Texture2D, a placeholder texture with a size and no pixels.
namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public byte[] EncodeToPNG()
        {
            return new byte[0];
        }
    }
}
