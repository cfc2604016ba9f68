// Stand-in for the Unity engine: PhysicsMaterial2D, the friction and bounciness of a collider.
namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
        private float _friction = 0.4f;
        private float _bounciness;

        public PhysicsMaterial2D()
        {
        }

        public PhysicsMaterial2D(string name)
        {
            this.name = name;
        }

        public float friction
        {
            get { return _friction; }
            set { _friction = value; }
        }

        public float bounciness
        {
            get { return _bounciness; }
            set { _bounciness = value; }
        }
    }
}
