/*
 * Holds a breakable piece of scenery still (kinematic) at its starting spot until Crumble enables
 * its collider and physics and kicks it with a random sideways impulse. Once it is dynamic, each
 * collision can spawn dust, switch its layer and shake the camera on ground contact, and start a
 * timer that fades and deactivates it. ResetPosition restores the state recorded in Awake, so
 * Awake must run before any reset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

#pragma warning disable 0618

[RequireComponent(typeof (SpriteFX))]
[RequireComponent(typeof (PolygonCollider2D))]
[RequireComponent(typeof (Rigidbody2D))]
public class Debris : MonoBehaviour
{
    public Vector3 originalPosition { get; private set; }
    public bool shakeCameraOnGround;
    public bool disableColliderOnGround = true;
    public bool disappear = true;
    /// <summary>
    /// Compared with the fraction passed to DebrisGroup.CrumblePercentage; lower values crumble
    /// earlier.
    /// </summary>
    [Range(0f, 1f)]
    public float crumbleOrder = 0.5f;
    public float crumbleForce;

    public GameObject dustParticlesPrefab;

    int _originalLayer;
    bool _originalColliderEnabled;
    PolygonCollider2D _collider;
    Rigidbody2D _rigidbody;
    SpriteFX _spriteFX;
    MainCamera _cameraDolly;

    private void Awake()
    {
        _collider = Require.Component<PolygonCollider2D>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _spriteFX = Require.Component<SpriteFX>(this);
        if (shakeCameraOnGround)
            _cameraDolly = Require.Component<MainCamera>(Camera.main);
        // Captured once so ResetPosition can return the piece here after any number of crumbles.
        originalPosition = transform.localPosition;
        _originalLayer = gameObject.layer;
        _originalColliderEnabled = _collider.enabled;
    }

    void OnValidate()
    {
        if (!LayerMask.LayerToName(gameObject.layer).StartsWith("Debris"))
        {
            Debug.LogWarning("Not in DebrisX layer.", this);
        }
    }

    public void ResetPosition()
    {
        // Cancels a pending DisappearLater so a reset piece is not hidden later by an older timer.
        StopAllCoroutines();
        // Reactivates pieces that DisappearLater already switched off.
        gameObject.SetActive(true);
        gameObject.layer = _originalLayer;
        transform.localPosition = originalPosition;
        transform.rotation = Quaternion.identity;
        _collider.enabled = _originalColliderEnabled;
        // Back to kinematic, which also makes Crumble and collision handling treat the piece as
        // intact again.
        _rigidbody.isKinematic = true;
        _rigidbody.velocity = Vector2.zero;
        _rigidbody.angularVelocity = 0f;
        _spriteFX.alpha = 1f;
    }

    public void Crumble()
    {
        // Only an intact piece is kicked, so repeated calls do not add more impulses.
        if (_rigidbody.isKinematic)
        {
            _collider.enabled = true;
            _rigidbody.isKinematic = false;
            // The impulse is scaled by mass, so the velocity change does not depend on mass. For
            // example, Random.value 0.9 and crumbleForce 10 give (0.4, 0.3)*10, a change of (4,
            // 3).
            _rigidbody.AddForce(new Vector2(Random.value - 0.5f, 0.3f)*crumbleForce*_rigidbody.mass,
                forceMode: ForceMode2D.Impulse);
            _rigidbody.WakeUp();
        }
    }

    System.Collections.IEnumerator DisappearLater()
    {
        yield return new WaitForSeconds(20f);
        if (disappear)
        {
            _spriteFX.FadeOut(1f);
            yield return new WaitForSeconds(1f);
            gameObject.SetActive(false);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Collisions are ignored until the piece has crumbled.
        if (!_rigidbody.isKinematic)
        {
            if (dustParticlesPrefab != null)
            {
                Vector3 dustPosition = collision.contacts[0].point;
                // Keeps the dust at the piece's depth instead of the contact's z.
                dustPosition.z = transform.position.z;
                var dust = Pool.SpawnGO(dustParticlesPrefab, dustPosition, Quaternion.identity);
                dust.transform.SetParent(Managers.world.gameLayer);
                dust.SetActive(true);
            }
            if (collision.gameObject.CompareTag("Ground"))
            {
                if (disableColliderOnGround)
                {
                    gameObject.layer = LayerMask.NameToLayer("CollideWithGround");
                }
                if (shakeCameraOnGround)
                {
                    _cameraDolly.Shake(transform.position);
                }
            }
            if (disappear)
            {
                // Each collision starts its own timer.
                StartCoroutine(DisappearLater());
            }
        }
    }
}
