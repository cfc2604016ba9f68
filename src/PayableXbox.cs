/*
 * A one-time purchase. It fades a logo glow along glowCurve over glowDuration seconds, crumbles
 * the object's debris, shows the controller object, bobs it for 60 seconds and then destroys
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PayableXbox : Payable
{
    public GameObject controller;

    public float glowDuration = 1;
    public SpriteFX logo;
    public AnimationCurve glowCurve;

    /// <summary>
    /// Set right after the coroutine starts, so CanPay refuses a second payment.
    /// </summary>
    private bool paid = false;

    public override void Start()
    {
        base.Start();
    }

    public override bool CanPay()
    {
        return !paid && base.CanPay();
    }

    public override void Pay()
    {
        StartCoroutine(PayInternal());
        paid = true;
    }

    private IEnumerator PayInternal()
    {
        // Fade in glow
        float elapsed = 0;
        while (elapsed < glowDuration)
        {
            elapsed += Time.deltaTime;
            logo.alpha = glowCurve.Evaluate(elapsed / glowDuration);
            yield return null;
        }
        
        // Crumble away
        GetComponent<DebrisGroup>().CrumblePercentage(1f);
        controller.SetActive(true);

        // Float around for a little bit, then destroy
        elapsed = 0f;
        while (elapsed < 60)
        {
            elapsed += Time.deltaTime;
            
            // Idle float.
            Vector3 pos = controller.transform.position;
            // Sets an absolute y rather than an offset: the amplitude is 3/32 units and the period
            // about 4.2 s.
            pos.y = Mathf.Sin(elapsed * 1.5f) * 3f / 32f;
            controller.transform.position = pos;

            yield return null;
        }

        Destroy(gameObject);
    }
}
