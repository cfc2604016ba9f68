using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hermit's bakery. It bakes breadPerDay loaves every morning and, every callInterval seconds
/// while it has loaves nobody is coming for, calls the closest beggar not already on the way. The
/// beggars queue in front of the bakery, one bread spot each, and each one that arrives while a
/// loaf is left eats it.
/// </summary>
public class Baker : MonoBehaviour
{
	public int breadPerDay = 3;
	public float callInterval = 10f;
	[Tooltip("Distance in front of the bakery to the first bread spot")]
	public float breadOffset = 1.5f;
	public float breadSpacing = 0.75f;

	List<Beggar> _beggars = new List<Beggar>();
	int _bread;
	float _nextCall;


	void Start()
	{
		_bread = breadPerDay;
		Managers.kingdom.OnDayStart += HandleOnDayStart;
	}


	void OnDestroy()
	{
		Managers.kingdom.OnDayStart -= HandleOnDayStart;
	}


	void Update()
	{
		if (Time.time < _nextCall)
		{
			return;
		}
		_nextCall = Time.time + callInterval;

		if (_bread > _beggars.Count)
		{
			var beggar = Managers.kingdom.GetClosestNonBakerBeggar(transform.position.x);
			if (beggar != null)
			{
				beggar.ComeToBaker(this);
				AddBeggar(beggar);
			}
		}
	}


	void HandleOnDayStart()
	{
		_bread = breadPerDay;
	}


	/// <summary>
	/// The beggar's spot in the queue, in front of the bakery (the side it faces).
	/// </summary>
	public float GetBreadPosition(Beggar beggar)
	{
		int index = Mathf.Max(0, _beggars.IndexOf(beggar));
		float facing = transform.lossyScale.x < 0f ? -1f : 1f;
		return transform.position.x + facing * (breadOffset + index * breadSpacing);
	}


	/// <summary>
	/// A called beggar leaves the queue either way; it gets a loaf if one is left.
	/// </summary>
	public bool TryEatBread(Beggar beggar)
	{
		bool called = _beggars.Contains(beggar);
		RemoveBeggar(beggar);
		if (called && _bread > 0)
		{
			_bread--;
			return true;
		}
		return false;
	}


	public void AddBeggar(Beggar beggar)
	{
		if (!_beggars.Contains(beggar))
		{
			_beggars.Add(beggar);
		}
	}


	public void RemoveBeggar(Beggar beggar)
	{
		_beggars.Remove(beggar);
	}
}
