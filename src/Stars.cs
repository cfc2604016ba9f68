/*
 * Every 5 s, turns the child particle systems on while the blended stars value is above 0.5,
 * masking fewer particles as it rises: with 1000 particles, 0.75 masks 500 and 1 masks none. At or
 * below 0.5 they are switched off once, until the value rises again.
 */
using System.Collections;
using UnityEngine;

public class Stars : MonoBehaviour
{
    public bool on = true;

    void Start()
    {
        var ps = GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>();
        foreach (var p in ps)
        {
            p.RefreshScatter();
            // Only the first system found refreshes its scatter.
            break;
        }
    }

    void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }

    private IEnumerator SlowUpdate()
    {
        var wait = new WaitForSeconds(5);
        while (true)
        {
            yield return wait;

            var stars = Managers.blender.state.stars.value;
            if (stars > 0.5f)
            {
                on = true;
                foreach (var ps in GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>())
                {
                    ps.particleMask = Mathf.RoundToInt((1f - stars) * 2f * ps.particleCount);
                    ps.enabled = true;
                }
            }
            else if (on)
            {
                on = false;
                foreach (var ps in GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>())
                    ps.enabled = false;
            }
        }
    }
}
