/*
 * One piece of a buildable boat: a sprite with a polygon outline, hidden while Available or
 * Stacked and shown half a second after becoming Built. CopyProperties turns a loose Droppable
 * into a physical copy of this piece. It gives the Droppable the same sprite and an outline
 * recentred on the piece's centroid, then releases its rigidbody. Awake computes the centroid once
 * from the first collider path.
 */
using UnityEngine;

public class BoatPart : MonoBehaviour {
    public enum State {
        Available,
        Stacked,
        Built,
    }

    State _state;

    public State state {
        get { return _state; }
    }

    public Droppable loosePart { get; private set; }

    public Vector2 centroid { get; private set; }

    SpriteRenderer    _renderer;
    PolygonCollider2D _collider;

    void Awake() {
        _collider = Require.Component<PolygonCollider2D>(this);

        _renderer = Require.Component<SpriteRenderer>(this);

        centroid = Util.GetCentroid(_collider.GetPath(0));
    }

    public void SetState(State state) {
        // Fetches the renderer if Awake has not run yet.
        if (_renderer == null) {
            _renderer = Require.Component<SpriteRenderer>(this);
        }

        _state = state;

        if (state == State.Available) {
            loosePart = null;

            _renderer.enabled = false;
        }
        else if (state == State.Stacked) {
            // Stacked keeps loosePart, while Available and Built clear it.
            _renderer.enabled = false;
        }
        else if (state == State.Built) {
            loosePart = null;

            _renderer.enabled = false;

            StartCoroutine(Appear());
        }
    }

    System.Collections.IEnumerator Appear() {
        yield return new WaitForSeconds(0.5f);

        _renderer.enabled = true;
    }

    public void CopyProperties(Droppable loosePart) {
        this.loosePart = loosePart;

        var renderer   = loosePart.GetComponentInChildren<SpriteRenderer>();
        var rigidbody  = loosePart.GetComponent<Rigidbody2D>();
        var collider   = loosePart.transform.GetChild(0).GetComponent<PolygonCollider2D>();

        // Shifting the outline by -centroid and placing the sprite at -centroid keeps outline and
        // image aligned. The loose part's origin, and so its centre of mass at zero, then sits at
        // the piece's centroid. A point (2, 0.5) with centroid (1, 0.5) becomes (1, 0).
        var points = _collider.GetPath(0);

        for (var i = 0; i < points.Length; i++) {
            points[i] -= centroid;
        }

        collider.SetPath(0, points);

        // Picks one of two debris layers with even odds.
        collider.gameObject.layer = LayerMask.NameToLayer(Random.value < 0.5f ? "Debris1" : "Debris2");

        renderer.sprite = _renderer.sprite;
        renderer.transform.localPosition = -centroid;

        rigidbody.centerOfMass = Vector2.zero;
        rigidbody.isKinematic = false;
    }
}
