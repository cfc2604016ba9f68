using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hit points of anything that can be hurt. A hit counts only from a source the object is damaged
/// by, and only while it is neither invulnerable nor dead. Every hit that counts, the killing one
/// included, lowers the hit points first and then raises OnReceiveDamage; the hit that brings them
/// to zero then raises OnDeath once, with the damager as the killer, and a pooled object that handles
/// its death goes back to its pool a few seconds later. Enabling the object, as a pooled spawn does,
/// brings back the initial hit points and the inspector's immunities.
/// </summary>
public class Damageable : MonoBehaviour
{
	public int initialHitPoints = 1;
	public DamageSurface surface;
	public Color flashColor = Color.white;
	public float flashDuration = 0.2f;
	/// <summary>
	/// Sources that do no damage to this object; every other source does.
	/// </summary>
	public List<DamageSource> immuneTo = new List<DamageSource>();

	/// <summary>
	/// Arguments: the damage taken, the damager and the source.
	/// </summary>
	public event Action<int, GameObject, DamageSource> OnReceiveDamage;
	/// <summary>
	/// Argument: the killer.
	/// </summary>
	public event Action<GameObject> OnDeath;

	HashSet<DamageSource> _immune;
	SpriteFX[] _spriteFXs;

	public int hitPoints { get; set; }
	public bool invulnerable { get; set; }
	public bool isDead { get; private set; }


	void Awake()
	{
		_immune = new HashSet<DamageSource>(immuneTo);

		var spriteFX = GetComponent<SpriteFX>();
		_spriteFXs = spriteFX != null ? new SpriteFX[] { spriteFX } : new SpriteFX[0];

		hitPoints = initialHitPoints;
	}


	void OnEnable()
	{
		_immune = new HashSet<DamageSource>(immuneTo);
		Reset();
	}


	/// <summary>
	/// Back to the initial hit points, alive and vulnerable; the immunities are left as they are.
	/// </summary>
	public void Reset()
	{
		hitPoints = initialHitPoints;
		isDead = false;
		invulnerable = false;
	}


	public bool IsDamagedBy(DamageSource source)
	{
		return !_immune.Contains(source);
	}


	public void EnableDamagedBy(DamageSource source)
	{
		_immune.Remove(source);
	}


	public void DisableDamagedBy(DamageSource source)
	{
		_immune.Add(source);
	}


	/// <summary>
	/// Hit points never drop below zero, so a damage of hitPoints kills outright.
	/// </summary>
	public void ReceiveDamage(int damage, GameObject damager, DamageSource source)
	{
		if (isDead || invulnerable || !IsDamagedBy(source))
		{
			return;
		}

		hitPoints = Mathf.Max(0, hitPoints - damage);
		HitFlash();

		if (OnReceiveDamage != null)
		{
			OnReceiveDamage(damage, damager, source);
		}

		// A handler may already have reset or despawned the object, hence the second look.
		if (hitPoints <= 0 && !isDead)
		{
			isDead = true;
			if (OnDeath != null)
			{
				OnDeath(damager);
				Pool.Despawn(gameObject, 3f);
			}
		}
	}


	/// <summary>
	/// Flashes the sprites that show this object, by default its own SpriteFX.
	/// </summary>
	public void HitFlash()
	{
		foreach (var spriteFX in _spriteFXs)
		{
			if (spriteFX != null)
			{
				spriteFX.FlashOverlay(flashColor, flashDuration);
			}
		}
	}


	/// <summary>
	/// For a ruler whose look lives under the steed: both the rider and the steed flash on a hit.
	/// </summary>
	public void SetSpriteFX(SpriteFX rider, SpriteFX steed)
	{
		_spriteFXs = new SpriteFX[] { rider, steed };
	}
}
