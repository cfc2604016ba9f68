using System.Collections;
using UnityEngine;

/// <summary>
/// A farmer works the plot the kingdom assigns it while the kingdom is safe, keeping the harvest in
/// its wallet (paid on to the ruler as taxes), shelters at night the way workers do, and flees
/// enemies met outside the borders. Mirrors Worker: GetTaskCost and AssignToFarm feed
/// Kingdom.ReassignFarms.
/// </summary>
public class Farmer : MonoBehaviour
{
	public static readonly int APFarm = Animator.StringToHash("Farm");
	public static readonly int APDone = Animator.StringToHash("Done");

	public float walkSpeed = 0.65f;
	public float runSpeed = 1.4f;
	public float workTime = 1.5f;
	public float fleeRange = 4f;

	Animator _animator;
	Mover _mover;
	Character _character;
	Wallet _wallet;
	Scanner _enemyScanner;
	StateMachine _fsm;
	Farmland _farmland;

	class State
	{
		public const int Idle = 0;
		public const int Farm = 1;
		public const int Shelter = 2;
		public const int Flee = 3;
	}


	void Awake()
	{
		_animator = Require.Component<Animator>(this);
		_mover = Require.Component<Mover>(this);
		_character = Require.Component<Character>(this);
		_wallet = Require.Component<Wallet>(this);

		_fsm = new StateMachine(State.Idle, this);
		_fsm.AddState(State.Idle, null, Idle, State.Idle, true);
		_fsm.AddState(State.Farm, null, Farm, State.Idle, true);
		_fsm.AddState(State.Shelter, null, Shelter, State.Idle, true);
		_fsm.AddState(State.Flee, null, Flee, State.Idle, true);

		// Fleeing takes precedence from every state, as for workers.
		_fsm.AddTransition(null, ShouldFlee, State.Flee, true);
		_fsm.AddTransition(State.Idle, ShouldFarm, State.Farm, true);
		_fsm.AddTransition(State.Shelter, ShouldFarm, State.Farm, true);
		_fsm.AddTransition(State.Idle, ShouldShelter, State.Shelter, true);

		_enemyScanner = new Scanner(transform, LayerMask.GetMask("Enemies"), fleeRange, 2f, 6f);
	}


	void OnEnable()
	{
		_farmland = null;
		_fsm.GoToState(State.Idle);

		Managers.kingdom.AddFarmer(this);
		Managers.stats.Increment(Stat.Farmers);
	}


	void OnDisable()
	{
		_farmland = null;
		Managers.kingdom.RemoveFarmer(this);
		Managers.stats.Decrement(Stat.Farmers);
	}


	void Update()
	{
		if (!_character.isGrabbed && !_character.inert)
		{
			_fsm.Update();
		}
	}


	/// <summary>
	/// Lower is better: one per metre between the farmer and the plot.
	/// </summary>
	public int GetTaskCost(Farmland farmland)
	{
		return (int)Mathf.Abs(farmland.transform.position.x - transform.position.x);
	}


	/// <summary>
	/// Null clears the plot. A farmer working another plot stops and goes to the new one.
	/// </summary>
	public void AssignToFarm(Farmland farmland)
	{
		if (farmland == _farmland)
		{
			return;
		}

		_farmland = farmland;
		if (_fsm.current == State.Farm)
		{
			_fsm.GoToState(State.Idle);
		}
	}


	bool ShouldFarm()
	{
		return _farmland != null && _farmland.farmable && Managers.kingdom.isSafe;
	}


	IEnumerator Farm()
	{
		var farmland = _farmland;

		while (_farmland == farmland && ShouldFarm())
		{
			_mover.SetGoal(farmland.GetWorkPosition(), walkSpeed);
			while (_mover.movingToGoal)
			{
				yield return null;
				if (_farmland != farmland)
				{
					yield break;
				}
			}

			_animator.ResetTrigger(APDone);
			_animator.SetTrigger(APFarm);
			yield return new WaitForSeconds(workTime);
			_animator.SetTrigger(APDone);

			// The plot may have gone while the farmer worked.
			if (_farmland != farmland || farmland == null)
			{
				yield break;
			}

			_wallet.coins += farmland.Work();
		}
	}


	IEnumerator Idle()
	{
		yield return null;

		_mover.SetGoal(transform.position.x + Random.Range(-0.3f, 0.3f), walkSpeed);
		while (_mover.movingToGoal)
		{
			yield return null;
		}
		yield return new WaitForSeconds(2f);
	}


	bool ShouldShelter()
	{
		return !Managers.kingdom.isDaytime;
	}


	/// <summary>
	/// Inside the borders the farmer stays about where it is; outside it heads for the nearer border,
	/// or a closer level 2 farmhouse.
	/// </summary>
	IEnumerator Shelter()
	{
		float pos = transform.position.x;
		float shelterPos = pos;
		bool outsideBorder = false;
		if (pos < Managers.kingdom.border.left)
		{
			shelterPos = Managers.kingdom.border.left;
			outsideBorder = true;
		}
		else if (pos > Managers.kingdom.border.right)
		{
			shelterPos = Managers.kingdom.border.right;
			outsideBorder = true;
		}

		if (outsideBorder)
		{
			foreach (var farmhouse in FindObjectsOfType<Farmhouse>())
			{
				float x = farmhouse.transform.position.x;
				if (farmhouse.level == 2 && Mathf.Abs(pos - x) < Mathf.Abs(shelterPos - pos))
				{
					shelterPos = x;
				}
			}
		}

		bool shouldRun = Mathf.Abs(shelterPos - pos) > 4f;
		_mover.SetGoal(shelterPos + Random.Range(-3f, 3f), shouldRun ? runSpeed : walkSpeed);
		while (_mover.movingToGoal)
		{
			yield return null;
		}

		yield return new WaitForSeconds(Random.Range(5f, 8f));
	}


	bool ShouldFlee()
	{
		float pos = transform.position.x;
		// Farmers inside the kingdom's borders never flee.
		if (pos > Managers.kingdom.border.left && pos < Managers.kingdom.border.right)
		{
			return false;
		}
		return _enemyScanner.GetClosest() != null;
	}


	IEnumerator Flee()
	{
		_animator.SetTrigger(APDone);
		_mover.SetSpeed(runSpeed, transform.position.x < Managers.kingdom.campfirePosition ? 1 : -1);
		yield return new WaitForSeconds(Random.Range(3f, 4f));
		_mover.SetSpeed(walkSpeed);
		yield return new WaitForSeconds(2f);
	}
}
