using System.Collections;
using UnityEngine;

/// <summary>
/// The castle's banker keeps a stash of coins for the ruler. When the ruler stands still by the
/// banker with more than keepCoins coins, the coins above that go into the stash one by one; when
/// the ruler stands there with an empty purse, the banker throws back up to withdrawCoins coins
/// from the stash. One exchange per visit: the ruler has to step away before the next. The castle
/// shows the stash, and the biggest stash is kept as a stat.
/// </summary>
public class Banker : MonoBehaviour, IPersistent
{
	public float range = 1.5f;
	public int keepCoins = 10;
	public int withdrawCoins = 5;
	public float coinInterval = 0.15f;

	int _stashedCoins;
	bool _exchanging;
	bool _servedThisVisit;
	Castle _shownOn;


	void Update()
	{
		// A castle upgrade replaces the castle, so the stash is shown again on the new one.
		if (Managers.kingdom.castle != _shownOn)
		{
			ShowStash();
		}

		var player = Managers.kingdom.player;
		if (player == null || _exchanging)
		{
			return;
		}

		if (Mathf.Abs(player.transform.position.x - transform.position.x) > range)
		{
			_servedThisVisit = false;
			return;
		}

		if (_servedThisVisit || player.isMoving)
		{
			return;
		}

		var wallet = player.GetComponent<Wallet>();
		if (wallet.coins > keepCoins)
		{
			StartCoroutine(Deposit(player, wallet));
		}
		else if (wallet.coins == 0 && _stashedCoins > 0)
		{
			StartCoroutine(Withdraw(player));
		}
	}


	IEnumerator Deposit(Player player, Wallet wallet)
	{
		_exchanging = true;
		_servedThisVisit = true;

		while (wallet.coins > keepCoins && Mathf.Abs(player.transform.position.x - transform.position.x) <= range)
		{
			wallet.MoveCoin(transform.position, true);
			_stashedCoins++;
			ShowStash();
			yield return new WaitForSeconds(coinInterval);
		}

		_exchanging = false;
	}


	IEnumerator Withdraw(Player player)
	{
		_exchanging = true;
		_servedThisVisit = true;

		int amount = Mathf.Min(withdrawCoins, _stashedCoins);
		for (int i = 0; i < amount; i++)
		{
			// Thrown toward the ruler, who alone may take them, as taxes are.
			float direction = Mathf.Sign(player.transform.position.x - transform.position.x);
			Coin coin = Pool.Spawn(Managers.holder.coinPrefab);
			coin.Drop(gameObject, new Vector2(direction * Random.Range(1.1f, 2.1f), 2.5f), new Vector2(0f, 0.5f), Droppable.PickUpPolicy.Nobody);
			coin.friendlyClaimer = player.gameObject;
			coin.nobodyCooldown = 0.6f;
			_stashedCoins--;
			ShowStash();
			yield return new WaitForSeconds(coinInterval);
		}

		_exchanging = false;
	}


	void ShowStash()
	{
		_shownOn = Managers.kingdom.castle;
		if (_shownOn != null)
		{
			_shownOn.SetStash(_stashedCoins);
		}
		Managers.stats.SetMax(Stat.BiggestStash, _stashedCoins);
	}


	object IPersistent.RetrieveData()
	{
		return new BankerData
		{
			stashedCoins = _stashedCoins,
		};
	}


	void IPersistent.ApplyData(object data)
	{
		var bankerData = (BankerData)data;
		_stashedCoins = bankerData.stashedCoins;
		ShowStash();
	}
}
