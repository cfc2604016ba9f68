using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A range sensor around a transform, built with new. It looks at a box that reaches range in front
/// of the origin (the facing is the sign of its x scale) and rangeBehind behind it, heightAbove
/// above and heightBelow below it, and finds the game objects whose colliders on the mask's layers
/// touch that box. A collider stands for the topmost of its ancestors that share its layer, so a
/// body part found is reported as the body; the origin and its ancestors are never found. After
/// SetTags only objects with one of those tags count.
/// </summary>
public class Scanner
{
	Transform _origin;
	int _layerMask;
	float _range;
	float _heightAbove;
	float _heightBelow;
	string[] _tags;
	List<GameObject> _found;
	GameObject[] _results;

	/// <summary>
	/// How far the box reaches behind the origin; the same as the range until set. Zero ignores
	/// everything behind, and a negative value starts the box that far in front.
	/// </summary>
	public float rangeBehind { get; set; }


	public Scanner(Transform origin, int layerMask, float range, float heightAbove = 1f, float heightBelow = 1f)
	{
		_origin = origin;
		_layerMask = layerMask;
		_range = range;
		_heightAbove = heightAbove;
		_heightBelow = heightBelow;
		_found = new List<GameObject>();
		_results = new GameObject[8];
		rangeBehind = range;
	}


	/// <summary>
	/// No tags, the default, lets every object count.
	/// </summary>
	public void SetTags(params string[] tags)
	{
		_tags = tags;
	}


	public bool IsAny()
	{
		return GetAny() != null;
	}


	public GameObject GetAny()
	{
		Scan();
		return _found.Count > 0 ? _found[0] : null;
	}


	/// <summary>
	/// Closest along x to the origin.
	/// </summary>
	public GameObject GetClosest()
	{
		Scan();
		return Util.FindClosestGameObject(_origin.position.x, _found);
	}


	/// <summary>
	/// A new list on every call.
	/// </summary>
	public List<GameObject> GetAll()
	{
		Scan();
		return new List<GameObject>(_found);
	}


	/// <summary>
	/// Fills a buffer owned by the scanner, which the next scan overwrites, and returns how many of
	/// its entries are valid.
	/// </summary>
	public int GetAll(out GameObject[] results)
	{
		Scan();
		if (_results.Length < _found.Count)
		{
			_results = new GameObject[_found.Count * 2];
		}
		_found.CopyTo(_results);
		results = _results;
		return _found.Count;
	}


	void Scan()
	{
		_found.Clear();

		Vector3 position = _origin.position;
		float facing = _origin.lossyScale.x < 0f ? -1f : 1f;
		// A negative rangeBehind larger than the range leaves no box at all.
		if (_range + rangeBehind < 0f)
		{
			return;
		}

		float front = position.x + facing * _range;
		float back = position.x - facing * rangeBehind;
		var pointA = new Vector2(Mathf.Min(front, back), position.y - _heightBelow);
		var pointB = new Vector2(Mathf.Max(front, back), position.y + _heightAbove);

		foreach (var collider in Physics2D.OverlapAreaAll(pointA, pointB, _layerMask))
		{
			var found = Owner(collider);
			// A tagged part of an untagged body still counts, as itself.
			if (!HasTag(found))
			{
				found = collider.gameObject;
			}
			if (!HasTag(found) || _origin.IsChildOf(found.transform))
			{
				continue;
			}
			if (!_found.Contains(found))
			{
				_found.Add(found);
			}
		}
	}


	static GameObject Owner(Collider2D collider)
	{
		Transform owner = collider.transform;
		int layer = owner.gameObject.layer;
		while (owner.parent != null && owner.parent.gameObject.layer == layer)
		{
			owner = owner.parent;
		}
		return owner.gameObject;
	}


	bool HasTag(GameObject candidate)
	{
		if (_tags == null || _tags.Length == 0)
		{
			return true;
		}
		foreach (var tag in _tags)
		{
			if (candidate.CompareTag(tag))
			{
				return true;
			}
		}
		return false;
	}
}
