using DG.Tweening;
using UnityEngine;

/*
Does what it says. Suspends movement at start and displays for a time.

This could be modified with more effects like fade in, etc.

NB If you plan on using this for a HUD then it will need a canvasgroup style wrapper to work with,
or a canvasrenderer to allow the color of the image alpha channel to change.

You can use the last two variables for modifying where you want the image to rest when its done.
*/
public class Popup : MonoBehaviour
{
	public float startAt = -1;
	public float delay = 0.1f;
	public float duration = 0.3f;
	public bool delayMultipliedByX;
	public AnimationCurve curve;

	Sequence _sequence;

	void Start()
	{
		Do();
	}

	public void Do()
	{
		if(delayMultipliedByX)
		{
			// Delay grows with distance from x = 0, so items further out appear later.
			delay *= Mathf.Abs(transform.localPosition.x);
		}

		_sequence = DOTween.Sequence().OnComplete(() => _sequence = null);
		_sequence.PrependInterval(delay);
		// From() makes the object start offset by startAt on Y and move back to where it is now.
		Tween move = transform.DOMoveY(transform.position.y + startAt, duration).From();
		move.SetEase(curve);
		_sequence.Append(move);
	}

	void OnDestroy()
    {
        if(_sequence != null)
        {
			_sequence.Kill(false);
			_sequence = null;
		}
    }


}
