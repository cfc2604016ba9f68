// Stand-in for the Unity engine: TextAsset, a text file asset.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        private string _text;

        public TextAsset(string text)
        {
            _text = text;
        }

        public string text
        {
            get { return _text; }
        }
    }
}
