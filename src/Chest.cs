/*
 * A chest that opens once a player who isn't running stands in its trigger. It spills its coins
 * one by one, shows as empty, and fades out after 10 s. Saved data either refills it or removes
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
class ChestData
{
	public int coins;
}

public class Chest : MonoBehaviour, IPersistent 
{
	private static readonly int APOpen = Animator.StringToHash("Open");
	private static readonly int APEmpty = Animator.StringToHash("Empty");

	public FloatRange spillRange;
	public AudioEmitter dropCoinSound;
	public int coins;

	private Animator _animator;
	private SpriteFX _spriteFX;
	private Collider2D _collider;
	private bool _wasTriggered;

	void Awake()
	{
		_animator = Require.Component<Animator>(this);
		_spriteFX = Require.Component<SpriteFX>(this);
		_collider = Require.Component<Collider2D>(this);
	}
	
	public void Fill(int numCoins)
	{
		_animator.SetTrigger("Close");
		_collider.enabled = true;
		_spriteFX.FadeIn(0.2f);
		coins = numCoins;
	}

	void OnTriggerStay2D(Collider2D other)
	{
		// _wasTriggered is set as soon as the coroutine starts, so the spill runs only once.
		if (!_wasTriggered){
			Player player = other.GetComponent<Player>();
			if (player != null && !player.isRunning){
				StartCoroutine(SpillCoins());
			}
		}
	}

	private IEnumerator SpillCoins()
	{
		_wasTriggered = true;
		_animator.SetTrigger(APOpen);
		dropCoinSound.Play(transform.position);

		yield return new WaitForSeconds(0.4f);
		_collider.enabled = false;

		// The count is scaled by the level's income multiplier and rounded. For example, 10 coins
		// at 1.5 spill 15.
		int numToDrop = Mathf.RoundToInt(coins * Managers.game.currentLevelConfig.incomeMultiplier);
		coins = 0;
		GetComponent<Persistent>().DontPersistInstance();

		while(numToDrop-- > 0) {
			Vector2 force = new Vector2(spillRange.Random(), 3f);
			Coin coin = Pool.Spawn<Coin>(Managers.holder.coinPrefab);
			// One coin drops every 0.1 s. Nobody can pick it up directly, but the player is set as
			// its friendly claimer.
			coin.Drop(gameObject, force, new Vector2(0f,0.25f), Droppable.PickUpPolicy.Nobody);
			coin.friendlyClaimer = Managers.kingdom.player.gameObject;

			yield return new WaitForSeconds(0.1f);
		}

		_animator.SetTrigger(APEmpty);

		yield return new WaitForSeconds(10f);
		_spriteFX.FadeOut(1f, SpriteFX.EndAction.Destroy);
	}

	#region persistence

	object IPersistent.RetrieveData()
	{
		return new ChestData { coins = coins };
	}

	void IPersistent.ApplyData(object data)
	{
		ChestData dataObject = data as ChestData;
		// A saved count of zero fades the chest out. Any other count refills and closes it.
		if (dataObject.coins == 0){
			_spriteFX.FadeOut(1f, SpriteFX.EndAction.Destroy);
		}
		else{
			Fill(dataObject.coins);
		}
	}

	#endregion

}
