/*
 * Sells a knight charge at a border marker. Paying orders one in-range knight that can charge to
 * charge, and Move relocates the marker with a fade-out, a pop-up from below and a bouncing
 * banner. Awake hides every sprite, so the marker stays invisible until its first Move. The popup
 * tween and the banner sequence clear their own fields on completion, so OnDestroy only kills
 * tweens that are still running.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class PayableBorder : Payable
{
    [Header("Border")]
    public float distanceFromWall = 3f;
    public float minCampfireDistance = 15f;
    public float knightRange;
    public GameObject banner;

    private Tweener _popup;
    /// <summary>
    /// True until the first MoveInternal runs. It tells that run to skip the fade-out, since the
    /// sprites are still at alpha zero from Awake.
    /// </summary>
    private bool _firstLocation;

    private Sequence _sequence;

    public override void Awake()
    {  
        base.Awake();
        foreach(SpriteFX spriteFX in _spriteFXs)
        {
            spriteFX.alpha = 0;
        }
        
        _firstLocation = true;
    }

    public override bool CanPay()
    {
        if(!base.CanPay())
            return false;
        
        foreach(Knight knight in Managers.kingdom.knights)
        {
            // Payment is offered only while at least one knight within knightRange on the x axis
            // can charge. Pay uses the same test to pick its target.
            if(knight.CanCharge() && Mathf.Abs(knight.transform.position.x - transform.position.x) <= knightRange)
                return true;
        }
        
        return false;
    }

    public override void Pay()
    {
        // Find our target knight (nearest knight with the most archers)
        Knight targetKnight = null;
        int bestArcherCount = 0;
        
        foreach(Knight knight in Managers.kingdom.knights)
        {
            // Uses >=, so ties go to the later knight in the list, and a knight with zero archers
            // still qualifies. For example, archer counts 2, 3, 3 pick the second knight with 3.
            if(knight.CanCharge() && Mathf.Abs(knight.transform.position.x - transform.position.x) <= knightRange && knight.numArchers >= bestArcherCount)
            {
                targetKnight = knight;
                bestArcherCount = knight.numArchers;
            }
        }
        
        if (targetKnight != null)
            targetKnight.DoCharge();
    }
    
    public void Move(float newPosition)
    {
        // Only x is compared, so a call with the current x does nothing: no fade and no popup.
        if (transform.position.x != newPosition)
            StartCoroutine(MoveInternal(newPosition));
    }

    private IEnumerator MoveInternal(float newPosition)
    {
        if (!_firstLocation)
        {
            foreach(SpriteFX spriteFX in _spriteFXs)
                spriteFX.FadeOut(0.3f);
            yield return new WaitForSeconds(0.3f);
        }

        _firstLocation = false;

        Vector3 pos = transform.position;
        pos.x = newPosition;
        // Starts below rest height so the DOMoveY tween can pop the marker up to y = 0 with an
        // OutBack overshoot.
        pos.y = -2;
        transform.position = pos;

        // Use campfire pos to find side, better than the object position in case we're moving
        transform.localScale = new Vector3(transform.position.x > Managers.kingdom.campfirePosition ? 1 : -1, 1f, 1f);

        // Use DotWeen
        _popup = transform.DOMoveY(0, 0.7f);
        _popup.SetEase(Ease.OutBack);
        // Clearing the field when the tween finishes lets OnDestroy tell whether a popup is still
        // live.
        _popup.OnComplete(
            () =>
            {
                _popup = null;
            });

        _sequence = DOTween.Sequence();
        _sequence.OnComplete(
            () =>
            {
                _sequence = null;
            });
        _sequence.PrependInterval(0.5f);
        // From() grows the banner from zero height to its current Y scale, after the 0.5 s
        // interval.
        _sequence.Append(banner.transform.DOScaleY(0f, 0.6f).From().SetEase(Ease.OutBounce));

        foreach(SpriteFX spriteFX in _spriteFXs)
            spriteFX.FadeTo(0.1f, 1f);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        
        // Kills the popup tween and the banner sequence so they do not keep driving a destroyed
        // transform.
        if(_popup != null)
            _popup.Kill(false);
        if(_sequence != null)
            _sequence.Kill(false);
    }
}
