// Stand-in for Unity UI: InputField, which stores its text.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        private string _text = "";

        public string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }
    }
}
