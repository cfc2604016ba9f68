// Stand-in for the Unity engine: Camera, which renders nothing; its screen-to-world mapping is orthographic math around its position.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> _all = new List<Camera>();

        private float _orthographicSize = 5f;
        private RenderTexture _targetTexture;

        public Camera()
        {
            _all.Add(this);
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            EngineHost.OnReset += _all.Clear;
        }

        public static Camera main
        {
            get
            {
                _all.RemoveAll(c => c._destroyed);
                foreach (Camera c in _all)
                    if (c.gameObject != null && c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }

        public float orthographicSize
        {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        public RenderTexture targetTexture
        {
            get { return _targetTexture; }
            set { _targetTexture = value; }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float pixelWidth = _targetTexture != null ? _targetTexture.width : Screen.width;
            float pixelHeight = _targetTexture != null ? _targetTexture.height : Screen.height;
            // The camera is always treated as orthographic and unrotated, looking along +z; Unity
            // also handles perspective cameras and rotation.
            float height = 2f * _orthographicSize;
            float width = height * pixelWidth / pixelHeight;
            Vector3 center = transform.position;
            return new Vector3(center.x + (position.x / pixelWidth - 0.5f) * width,
                center.y + (position.y / pixelHeight - 0.5f) * height,
                center.z + position.z);
        }

        /// <summary>
        /// Draws nothing; Unity renders into targetTexture or the screen.
        /// </summary>
        public void Render()
        {
        }
    }
}
