// Stand-in for the Unity engine: RenderTexture, a placeholder render target with a size.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private int _depth;
        private RenderTextureFormat _format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            _depth = depth;
            _format = format;
        }

        public void Release()
        {
        }

        public void DiscardContents()
        {
        }
    }
}
