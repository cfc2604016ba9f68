/*
 * A bunny that wanders to random points within 5 units either side of where it stood one frame
 * after its first enable, pausing 2 seconds between walks, and drops an unclaimable coin when it
 * dies. The habitat is forgotten on disable, so a reused bunny measures it again from its new
 * spot.
 */
using System.Collections;
using UnityEngine;

public class Bunny : MonoBehaviour
{
    // Stats
    public float walkSpeed = 0.6f;

    // Privates
    private Mover _mover;
    private Damageable _damageable;
    private FloatRange _habitat;
    private bool _habitatSet;

    private void Awake ()
    {
        _mover = Require.Component<Mover>(this);
        _damageable = Require.Component<Damageable>(this);
    }

    private void OnEnable ()
    {
        _damageable.OnDeath += HandleOnDeath;
        StartCoroutine(Wander());
    }

    private void OnDisable ()
    {
        _damageable.OnDeath -= HandleOnDeath;
        // Clearing the flag makes the next enable center the habitat on the bunny's new position.
        _habitatSet = false;
    }

    private void HandleOnDeath (GameObject killer)
    {
        Coin coin = Pool.Spawn(Managers.holder.coinPrefab);
        coin.Drop(gameObject, new Vector2(Random.Range(-0.5f, 0.5f), 0.5f), new Vector2(0f, 0.1f),
            Droppable.PickUpPolicy.Nobody);
    }

    private IEnumerator Wander ()
    {
        yield return null; // wait a frame for the world to appear

        if (!_habitatSet)
        {
            // For example, a bunny at x 20 roams between x 15 and x 25.
            _habitat.min = transform.position.x - 5f;
            _habitat.max = transform.position.x + 5f;
            _habitatSet = true;
        }

        while (!_damageable.isDead)
        {
            _mover.SetGoal(_habitat.Random(), walkSpeed);
            while (_mover.movingToGoal)
            {
                yield return null;
                // Death is checked every frame while walking, so the coroutine ends at once
                // instead of after the walk finishes.
                if (_damageable.isDead)
                {
                    yield break;
                }
            }
            yield return new WaitForSeconds(2f);
        }
    }
}
