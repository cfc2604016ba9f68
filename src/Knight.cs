using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A knight guards one side of the kingdom just inside its border, gathering a squad of archers
/// that follow it. Paid at a border banner, a knight that can charge leads its squad out to the
/// closest portal on its side, holding fire on the way, and stays there while the portal still
/// stands, the squad lasts and it is day; a portal brought down on a charge raises the knight's
/// rank, and every rank and a charged knight statue let it lead more archers. When a boat waits at
/// the beach with room for knights, a guarding knight goes aboard. A knight lost while it carries
/// its shop's shield leaves that shop broken.
/// </summary>
public class Knight : MonoBehaviour, IPersistent
{
	public static readonly int ASStand = Animator.StringToHash("Stand");

	class State
	{
		public const int Guard = 0;
		public const int Charge = 1;
		public const int Board = 2;
	}

	public float walkSpeed = 0.65f;
	public float runSpeed = 1.4f;
	[Tooltip("How far inside the border the knight stands guard")]
	public float guardDistance = 2f;
	[Tooltip("How far in front of the portal a charge halts")]
	public float attackDistance = 6f;
	public float recruitInterval = 5f;
	public int baseArchers = 3;
	public int archersPerRank = 1;
	public int statueBonusArchers = 2;
	public int maxRank = 3;

	public Side side { get; private set; }
	public bool holdFire { get; private set; }
	public int rank { get; private set; }
	public int numArchers { get { return _archers.Count; } }

	Animator _animator;
	Mover _mover;
	Character _character;
	StateMachine _fsm;
	List<Archer> _archers = new List<Archer>();
	PayableShield _shieldShop;
	Portal _chargeTarget;


	void Awake()
	{
		_animator = Require.Component<Animator>(this);
		_mover = Require.Component<Mover>(this);
		_character = Require.Component<Character>(this);

		_fsm = new StateMachine(State.Guard, this);
		_fsm.AddState(State.Guard, null, Guard, State.Guard);
		_fsm.AddState(State.Charge, null, Charge, State.Guard, false);
		_fsm.AddState(State.Board, null, Board, State.Guard);

		_fsm.AddTransition(State.Guard, ShouldBoard, State.Board, true);
	}


	/// <summary>
	/// A new knight takes the side with fewer knights; a shield from a shop moves it to the shop's
	/// side.
	/// </summary>
	void OnEnable()
	{
		side = Managers.kingdom.NumKnightsOnSide(Side.Left) <= Managers.kingdom.NumKnightsOnSide(Side.Right) ? Side.Left : Side.Right;
		rank = 0;
		holdFire = false;
		_chargeTarget = null;
		_fsm.GoToState(State.Guard);

		Managers.kingdom.AddKnight(this);
		Managers.stats.Increment(Stat.Knights);
	}


	void OnDisable()
	{
		Managers.kingdom.RemoveKnight(this);
		Managers.stats.Decrement(Stat.Knights);
		ReleaseArchers();

		// Unloading a level or ending the game does not break the shop; losing the knight in play
		// does.
		if (_shieldShop != null && Managers.game.state == Game.State.Playing)
		{
			_shieldShop.OnKnightDestroyed();
		}
		_shieldShop = null;
	}


	void Update()
	{
		if (!_character.isGrabbed && !_character.inert)
		{
			_fsm.Update();
		}
	}


	public void AddArcher(Archer archer)
	{
		if (!_archers.Contains(archer))
		{
			_archers.Add(archer);
		}
	}


	public void RemoveArcher(Archer archer)
	{
		_archers.Remove(archer);
	}


	/// <summary>
	/// Only a guarding knight, in daytime, with a standing portal on its side.
	/// </summary>
	public bool CanCharge()
	{
		if (_fsm.current != State.Guard || _character.inert || _character.isGrabbed || !Managers.kingdom.isDaytime)
		{
			return false;
		}
		var portal = Managers.kingdom.closestPortal[side];
		return portal != null && portal.canSpawnWave;
	}


	public void DoCharge()
	{
		_chargeTarget = Managers.kingdom.closestPortal[side];
		if (_chargeTarget != null)
		{
			_fsm.GoToState(State.Charge);
		}
	}


	/// <summary>
	/// The shield's shop is told it was taken, and the knight wears the shield's banner colour.
	/// </summary>
	public void GrabShield(DroppableShield shield)
	{
		if (shield == null)
		{
			return;
		}

		var shieldFX = shield.GetComponent<SpriteFX>();
		if (shieldFX != null)
		{
			_character.outfitColor = shieldFX.recolorA;
		}

		_shieldShop = shield.shieldShop;
		if (_shieldShop != null)
		{
			side = _shieldShop.side;
			_shieldShop.OnShieldTaken();
		}
	}


	/// <summary>
	/// Like Worker.Embark: the knight hops to a random spot on the deck and stays there, inert; its
	/// squad is released.
	/// </summary>
	public void Embark(Boat boat)
	{
		boat.numKnights++;
		ReleaseArchers();
		holdFire = false;

		var position = boat.GetRandomDeckPosition();
		transform.SetParent(boat.body);
		transform.DOLocalMoveX(position.x, 0.5f);
		transform.DOLocalMoveY(position.y, 0.3f).SetEase(Ease.InBack);
		transform.DOLocalMoveZ(position.z, 0.3f);
		_animator.Play(ASStand);
		_character.BecomeInert();
	}


	int GetSquadSize()
	{
		int size = baseArchers + rank * archersPerRank;
		if (Managers.kingdom.knightStatueCharged)
		{
			size += statueBonusArchers;
		}
		return size;
	}


	void ReleaseArchers()
	{
		foreach (var archer in new List<Archer>(_archers))
		{
			archer.RemoveFromKnight();
		}
		_archers.Clear();
	}


	IEnumerator Guard()
	{
		holdFire = false;
		// Waits one frame so a queued charge or boarding can take over first.
		yield return null;

		float post = Managers.kingdom.border[side] - (int)side * guardDistance;
		_mover.SetGoal(post + Random.Range(-0.5f, 0.5f), walkSpeed);
		while (_mover.movingToGoal)
		{
			yield return null;
		}
		_mover.SetDirection((int)side);

		int missing = GetSquadSize() - numArchers;
		if (missing > 0)
		{
			Managers.kingdom.FetchArchersForJob(gameObject, missing);
		}

		yield return new WaitForSeconds(recruitInterval);
	}


	IEnumerator Charge()
	{
		var target = _chargeTarget;
		if (target == null)
		{
			yield break;
		}

		// The squad keeps its arrows for the portal.
		holdFire = true;
		_mover.SetGoal(target.transform.position.x - (int)side * attackDistance, runSpeed);
		while (_mover.movingToGoal && target != null && target.canSpawnWave)
		{
			yield return null;
		}

		holdFire = false;
		_mover.Stop();
		_mover.SetDirection((int)side);

		while (target != null && target.canSpawnWave && numArchers > 0 && Managers.kingdom.isDaytime)
		{
			yield return new WaitForSeconds(1f);
		}

		if (target == null || !target.canSpawnWave)
		{
			rank = Mathf.Min(rank + 1, maxRank);
		}
		_chargeTarget = null;
	}


	bool ShouldBoard()
	{
		var boat = Managers.kingdom.boat;
		return boat != null && boat.state == Boat.State.WaitingForPlayer && boat.numKnights < boat.maxKnights;
	}


	IEnumerator Board()
	{
		var boat = Managers.kingdom.boat;
		_mover.SetGoal(boat.gameObject, runSpeed);
		while (_mover.movingToGoal)
		{
			yield return null;
		}

		if (ShouldBoard())
		{
			Embark(boat);
		}
	}


	object IPersistent.RetrieveData()
	{
		return new KnightData
		{
			side = side,
			rank = rank,
			state = _fsm.current,
			shieldShop = new PersistentObjectLink(_shieldShop),
		};
	}


	/// <summary>
	/// A knight saved mid-charge charges again at the closest portal on its side; boarding is
	/// decided afresh.
	/// </summary>
	void IPersistent.ApplyData(object data)
	{
		var knightData = (KnightData)data;
		side = knightData.side;
		rank = knightData.rank;
		_shieldShop = knightData.shieldShop.GetComponent<PayableShield>();

		if (knightData.state == State.Charge)
		{
			DoCharge();
		}
	}
}
