/*
 * Plays a DOTween sequence on Start: it waits delay seconds, then grows the object's y scale from
 * 0 to its current value over 0.6 seconds. Each Do call builds a new sequence, and the latest one
 * is killed when the object is destroyed.
 */
using UnityEngine;
using DG.Tweening;

public class FoldOut : MonoBehaviour
{
	public float delay;

	// Private variables
	private Sequence _sequence;

	void Start()
	{
		Do();
	}

	public void Do()
	{
		_sequence = DOTween.Sequence();
		_sequence.PrependInterval(delay);
		// From() makes the tween run from 0 to the current scale rather than toward 0.
		_sequence.Append(transform.DOScaleY(0, 0.6f).From().SetEase(Ease.InOutQuart));
	}

	void OnDestroy()
	{
		if (_sequence != null)
		{
			_sequence.Kill();
			_sequence = null;
		}
	}
}
