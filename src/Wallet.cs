/*
 * Holds a coin count for an entity. It picks up coins that touch its trigger, drops coins on
 * demand, and pays taxes to the player. Every write through the coins property is capped at
 * maxCoins and refreshes the optional coin bag display. When a non-running player stays in contact
 * and the count is above payTaxesAbove, a coroutine pauses the mover and drops the surplus toward
 * the player one coin at a time. The count is saved and restored through IPersistent using
 * WalletData.
 */
using UnityEngine;
using System.Collections;

public class Wallet : MonoBehaviour, IPersistent
{
    public Vector3 position;
    public AudioEmitter pickupSound;
    public AudioEmitter payTaxesSound;
    public bool onlyGrabPlayerCoins;
    public bool showCoinBag;
    public int payTaxesAbove = 1;
    public int maxCoins = 1000;
    public bool canGrabCoins = true;

    private int _coins;
    private CoinBag _coinBag;
    private Mover _mover;
    private bool _payingTaxes;

    public int coins
    {
        get
        {
            return _coins;
        }
        set
        {
            // Only the upper bound is clamped here.
            _coins = Mathf.Min(maxCoins, value);
            ShowCoinBag();
        }
    }

    public event System.Action OnPickupCoin;

    public static bool DebugDisableTaxes { get; set; }

    private void Awake()
    {
        if (showCoinBag == true)
        {
            // The coin bag is resolved only when it will be shown, so ShowCoinBag must keep
            // checking showCoinBag before using it.
            _coinBag = Require.Component<CoinBag>(Require.UniqueGameObjectWithTag("CoinBag"));
        }
        _mover = Require.Component<Mover>(this);
    }

    private void Start()
    {
        ShowCoinBag();
    }

    private void OnEnable()
    {
        // Writes the field directly, so the bag display isn't refreshed until the next coins write
        // or Start.
        _coins = 0;
    }

    private bool TryToPayTaxes(Collider2D other)
    {
        if (DebugDisableTaxes) return false;
        // The _payingTaxes flag stops a second payment coroutine from starting while one is
        // running, even though trigger contact repeats every physics step.
        if (!_payingTaxes && coins > payTaxesAbove)
        {
            Player player = other.GetComponent<Player>();
            if (player != null && !player.isRunning)
            {
                StartCoroutine(PayTaxes());
                return true;
            }
        }
        return false;
    }

    private IEnumerator PayTaxes()
    {
        _payingTaxes = true;

        _mover.Pause(1);

        yield return new WaitForSeconds(0.4f);

        payTaxesSound.Play(transform.position, -1);

        // Surplus above the threshold. For example, 4 coins with payTaxesAbove 1 drops 3.
        var numCoins = (coins - payTaxesAbove);

        for (var i = 0; i < numCoins; ++i)
        {
            // The sign of the player's offset makes each coin fly toward the player, with a random
            // horizontal strength.
            var force = Random.Range(1.1f, 2.1f) * Mathf.Sign(Managers.kingdom.player.transform.localPosition.x - transform.localPosition.x);
            // Coins are dropped with the Nobody pickup policy, with the player as friendly claimer
            // and a 0.6 cooldown.
            DropCoin(new Vector2(force, 2.5f), Droppable.PickUpPolicy.Nobody, Managers.kingdom.player.gameObject, 0.6f);

            yield return new WaitForSeconds(0.1f);

            // Stops early if the count has already fallen to the threshold while waiting between
            // coins.
            if (coins <= payTaxesAbove)
            {
                break;
            }
        }

        _payingTaxes = false;
    }

    public bool TryToGrabCoin(GameObject coinObject, bool force = false)
    {
        // Only grabs when enabled and not full. With onlyGrabPlayerCoins set, only coins dropped
        // by the player are taken.
        if (canGrabCoins && _coins < maxCoins)
        {
            Coin coin = coinObject.GetComponent<Coin>();
            if (coin != null && coin.CanBePickedUp(gameObject))
            {
                if (coin.droppedByPlayer || !onlyGrabPlayerCoins)
                {
                    SuckCoin(coin);
                    if (OnPickupCoin != null) OnPickupCoin();
                }
            }
        }
        return false;
    }

    private void SuckCoin(Coin coin, bool playSound = true)
    {
        // The coin is flagged so it animates into the wallet instead of staying in the world.
        coin.fake = true;
        coin.pickedUp = true;
        coin.MoveTo(transform, position, true);
        if (_coins < maxCoins)
        {
            ++coins;
        }

        if (playSound && pickupSound != null)
        {
            pickupSound.Play(transform.position);
        }
    }

    public Coin MoveCoin(Vector3 target, bool destroyAfter = false)
    {
        // Position's x is multiplied by localScale.x, so the spawn point mirrors when the wallet
        // is flipped.
        Vector3 localPosition = new Vector3(transform.localScale.x * position.x, position.y);
        Coin newCoin = Pool.Spawn(Managers.holder.coinPrefab);
        newCoin.transform.parent = transform.parent;
        newCoin.transform.position = transform.position + localPosition;
        newCoin.fake = true;
        newCoin.MoveTo(target, destroyAfter);
        --coins;
        return newCoin;
    }

    public Coin DropCoin()
    {
        // A small random sideways toss with the same upward push, which any object except this
        // wallet may pick up.
        return DropCoin(new Vector2(Random.Range(-0.5f, 0.5f), 2.5f), Droppable.PickUpPolicy.AnybodyExceptDropper);
    }

    public Coin DropCoin(Vector2 force, Droppable.PickUpPolicy policy, GameObject receiver = null, float nobodyCooldown = -1f)
    {
        // An empty wallet returns null and spawns nothing.
        if (coins > 0)
        {
            Coin coin = Pool.Spawn(Managers.holder.coinPrefab);
            coin.Drop(gameObject, force, position, policy);

            coin.friendlyClaimer = receiver;
            if (nobodyCooldown >= 0) coin.nobodyCooldown = nobodyCooldown;
            --coins;
            return coin;
        }
        return null;
    }

    public void ShowCoinBag()
    {
        if (showCoinBag)
        {
            _coinBag.ShowCoins(coins);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Paying taxes takes precedence. A coin is grabbed only when no payment started on this
        // contact.
        if (!TryToPayTaxes(other))
        {
            TryToGrabCoin(other.gameObject);
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!TryToPayTaxes(other))
        {
            TryToGrabCoin(other.gameObject);
        }
    }

    object IPersistent.RetrieveData()
    {
        WalletData data = new WalletData();
        data.coins = coins;
        return data;
    }

    void IPersistent.ApplyData(object data)
    {
        var walletData = (WalletData)data;
        coins = walletData.coins;
    }
}

/// <summary>
/// Only the coin count is saved.
/// </summary>
[System.Serializable]
class WalletData
{
    public int coins;
}
