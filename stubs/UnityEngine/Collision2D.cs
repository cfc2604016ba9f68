// Stand-in for the Unity engine: Collision2D, what OnCollisionEnter2D/Stay2D receive about the other side.
namespace UnityEngine
{
    public class Collision2D
    {
        private readonly Collider2D _collider;
        private readonly Rigidbody2D _rigidbody;
        private readonly ContactPoint2D[] _contacts;

        internal Collision2D(Collider2D collider, Rigidbody2D rigidbody, ContactPoint2D[] contacts)
        {
            _collider = collider;
            _rigidbody = rigidbody;
            _contacts = contacts;
        }

        public GameObject gameObject
        {
            get { return _rigidbody != null ? _rigidbody.gameObject : _collider.gameObject; }
        }

        public Collider2D collider
        {
            get { return _collider; }
        }

        public Rigidbody2D rigidbody
        {
            get { return _rigidbody; }
        }

        public ContactPoint2D[] contacts
        {
            get { return _contacts; }
        }
    }
}
