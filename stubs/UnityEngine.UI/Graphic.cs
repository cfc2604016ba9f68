// Stand-in for Unity UI: Graphic, the base of UI texts and images; stores colour and material; cross-fades draw nothing.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        internal static Material _defaultMaterial;

        private Color _color = Color.white;
        private Material _material;

        public Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public Material material
        {
            get
            {
                if (_material != null)
                    return _material;
                if (_defaultMaterial == null)
                    _defaultMaterial = new Material((Shader)null) { name = "Default UI Material" };
                return _defaultMaterial;
            }
            set { _material = value; }
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }
    }
}
