// Stand-in for Unity UI: Text, which stores its string and font settings.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        private string _text = "";
        private Font _font;
        private int _fontSize = 14;

        public string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }

        public Font font
        {
            get { return _font; }
            set { _font = value; }
        }

        public int fontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
    }
}
