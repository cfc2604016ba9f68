/*
 * Freezes the waterfall once winter arrives. A coroutine checks winterness every 10 seconds, and
 * when it reaches 0.5 the stream animators are triggered to freeze, the splashes and ripples are
 * hidden, and the spawn sound stops. The change happens once per enable; enabling again restarts
 * the polling.
 */
using UnityEngine;
using System.Collections;

public class Waterfall : MonoBehaviour
{
    public Animator stream, streamBack;
    public Animator splashes;
    public Animator ripples;

    private static readonly int APFreeze = Animator.StringToHash("Freeze");

    private SteedSpawn _steedSpawn;

    private void Awake()
    {
        _steedSpawn = Require.Component<SteedSpawn>(this);
    }

    private void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }

    private IEnumerator SlowUpdate()
    {
        while (Managers.world.winterness < 0.5f)
        {
            yield return new WaitForSeconds(10f);
        }

        stream.SetTrigger(APFreeze);
        streamBack.SetTrigger(APFreeze);
        splashes.gameObject.SetActive(false);
        ripples.gameObject.SetActive(false);
        _steedSpawn.StopSound();
    }
}
