/*
 * Builds a decorated tree that is paid into one ball at a time. Awake hides every child whose name
 * contains "Ball" and queues them in random order. Each Pay reveals the next ball, and once none
 * are left it spawns a sleigh above the tree. Meanwhile a coroutine fades snow on the tree in and
 * out to follow the blender's snow value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChristmasTreeData
{
	public int numBallsRemaining;
}

public class ChristmasTree : Payable, IPersistent
{
	private List<GameObject> _balls;
	private List<GameObject> _remaining;
	private SpriteFX _snow;
	private bool _snowOn;

	public ChristmasSleigh sleighPrefab;

	public override void Awake ()
	{
		base.Awake();
		_snow = Require.Component<SpriteFX>(transform.Find("Snow"));
		_balls = new List<GameObject>();
		_remaining = new List<GameObject>();
		foreach (Transform child in transform)
		{
			if (child.name.Contains("Ball"))
			{
				// Inserting at a random index from 0 to Count gives the queue a random order. The
				// order is rebuilt on every Awake, so the balls shown after a reload can differ.
				_balls.Add(child.gameObject);
				// Place into random slot.
				_remaining.Insert(Random.Range(0, _remaining.Count + 1), child.gameObject);
				child.gameObject.SetActive(false);
			}
		}
		// A zero-length fade hides the snow immediately.
		_snow.FadeOut(0, SpriteFX.EndAction.None);
		_snowOn = false;
		StartCoroutine(SlowUpdate());
	}

	public override void Pay ()
	{
		AddBall();
		// CanPay is checked after the ball is added, so the payment that reveals the last ball
		// spawns the sleigh. With 5 balls, the fifth payment does this. The sleigh appears 6 units
		// above the tree and within 2 units to either side.
		if (CanPay())
			Select();
		else
		{
			ChristmasSleigh sleigh = Instantiate<ChristmasSleigh>(sleighPrefab);
			sleigh.transform.SetParent(transform.parent);
			sleigh.transform.position = transform.position + new Vector3(Random.Range(-2f, 2f), 6);
		}
	}

	private IEnumerator SlowUpdate ()
	{
		while (true)
		{
			yield return new WaitForSeconds(10);
			// Snow switches off below 0.1 and on above it. The 180-second wait after switching on
			// keeps the tree from toggling rapidly around that value.
			if (_snowOn)
			{
				if (Managers.blender.state.snow.value < 0.1f)
				{
					_snow.FadeOut(1, SpriteFX.EndAction.None);
					_snowOn = false;
				}
			}
			// These are in a big if else chain because we dont want to flicker on/off on the edge
			else if (Managers.blender.state.snow.value > 0.1f)
			{
				_snow.FadeIn(1);
				_snowOn = true;
				// Less frequent updates when on
				yield return new WaitForSeconds(180);
			}
		}
	}

	private void AddBall ()
	{
		// Takes the front of the queue, so _remaining must not be empty here.
		_remaining[0].SetActive(true);
		_remaining.RemoveAt(0);
		RepositionCoinIndicators();
	}

	public override bool CanPay ()
	{
		return _remaining.Count > 0 && base.CanPay();
	}

	public override Vector3 FloatingCoinPosition (int i)
	{
		// Coins float at the next ball to be revealed. When _remaining is null or empty, the base
		// position is used instead.
		return (_remaining != null && _remaining.Count > 0)
			? _remaining[0].transform.position
			: floatingCoinPosition;
	}

	object IPersistent.RetrieveData ()
	{
		return new ChristmasTreeData { numBallsRemaining = _remaining.Count };
	}

	void IPersistent.ApplyData (object data)
	{
		ChristmasTreeData treeData = data as ChristmasTreeData;
		// Reveals balls until the count matches the saved one. No sleigh is spawned here.
		while (_remaining.Count > treeData.numBallsRemaining)
			AddBall();
	}
}
