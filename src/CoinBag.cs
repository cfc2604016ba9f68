/*
 * Shows the player's coin count as coins dropping into a bag that fades in, opens, blinks its
 * coins while open, then closes and fades out. ShowCoins compares the requested total with the
 * running count. A rise queues coins that AddCoinsOneByOne spawns at intervals; a fall cancels
 * queued coins first, then parks visible ones in a stack for reuse. FadeState and a single fade
 * coroutine stop opening and closing from overlapping, and delayed hides are cancelled by any
 * later Show.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CoinBag : MonoBehaviour
{
    private enum FadeState
    {
        FadingIn,
        Opening,
        Open,
        Closing,
        FadingOut,
        Hidden
    }

    private const float FadeInTime = 0.1f;
    private const float OpenTime = 0.3f;
    private const float CloseTime = 0.3f;
    private const float FadeOutTime = 0.2f;
    private const int OverflowLimit = 300; // no amount of coin detail will be shown above this limit

    public BagCoin bagCoinPrefab;
    public SpriteRenderer front;
    public SpriteRenderer back;
    public SpriteRenderer closed;
    public Text text;
    public float coinSpawnInterval = 0.2f;

    /// <summary>
    /// Advanced only by FadeInAndOpen and CloseAndFadeOut. Show and Hide read it to skip requests
    /// already under way.
    /// </summary>
    FadeState _fadeState;
    /// <summary>
    /// Visible coins in spawn order. Removal takes from the end, so the newest coins go first.
    /// </summary>
    List<BagCoin> _coins;
    Stack<BagCoin> _pool;
    /// <summary>
    /// Logical total, updated at once even while coins are still queued in _coinsToAdd.
    /// </summary>
    int _currentCoins;
    int _coinsToAdd;
    bool _addingCoins;

    Transform _container;
    Coroutine _fadeCoroutine;
    Coroutine _hideLaterCoroutine;
    Coroutine _blinkCoroutine;
    Sequence _tweenSequence;

    public static bool DebugHideCoinBag { get; set; }

    public Player player { get; set; }

    void Awake()
    {
        _coins = new List<BagCoin>();
        _pool = new Stack<BagCoin>();
        // Empty child at the bag's origin that holds the coins, so they move with the bag.
        _container = new GameObject().transform;
        _container.parent = transform;
        _container.localPosition = Vector3.zero;

        HideImmediate();
    }

    public void ShowCoins(int total)
    {
        if (DebugHideCoinBag)
        {
            return;
        }

        if (total < 0)
        {
            throw new System.Exception("Trying to show negative coin amount in bag");
        }

        if (total > _currentCoins)
        {
            // Only the difference is animated. An equal total changes nothing, and a debug-hidden
            // bag keeps its old count.
            AddCoins(total - _currentCoins);
            Show();
        }
        else if (total < _currentCoins)
        {
            RemoveCoins(_currentCoins - total);
            Show();
            // A falling total keeps the bag up for five seconds; a rising one relies on the hide
            // scheduled after each spawn.
            HideLater(5f);
        }
    }

    public void Show()
    {
        // Fix the bag position in case the player has moved to a different camera region
        Vector3 position = transform.localPosition;
        // Runs before the debug check, so the position is corrected even while hidden.
        position.x = (0.5f * Managers.screen.horizontalUnitsShown) - 1.3f;
        transform.localPosition = position;
        if (DebugHideCoinBag)
        {
            return;
        }

        CancelHideLater();

        if (_fadeState == FadeState.Open || _fadeState == FadeState.Opening ||
            _fadeState == FadeState.FadingIn)
        {
            return;
        }

        if (_fadeCoroutine != null)
        {
            // Interrupts a close in progress; FadeInAndOpen then kills that tween and resumes from
            // the current alphas.
            StopCoroutine(_fadeCoroutine);
        }

        _fadeCoroutine = StartCoroutine(FadeInAndOpen());
    }

    void HideImmediate()
    {
        _fadeState = FadeState.Hidden;
        Color transparent = new Color(1f, 1f, 1f, 0f);
        front.color = back.color = closed.color = transparent;
    }

    void Hide()
    {
        if (_fadeState == FadeState.Closing || _fadeState == FadeState.FadingOut ||
            _fadeState == FadeState.Hidden)
        {
            return;
        }

        if (_blinkCoroutine != null)
        {
            StopCoroutine(_blinkCoroutine);
            _blinkCoroutine = null;
        }

        if (_fadeCoroutine != null)
        {
            StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = null;
        }

        _fadeCoroutine = StartCoroutine(CloseAndFadeOut());
    }

    public void HideLater(float delay)
    {
        CancelHideLater();
        // Restarting the timer makes repeated calls push the hide back instead of stacking them.
        _hideLaterCoroutine = StartCoroutine(HideLaterInternal(delay));
    }

    void CancelHideLater()
    {
        if (_hideLaterCoroutine != null)
        {
            StopCoroutine(_hideLaterCoroutine);
        }

        _hideLaterCoroutine = null;
    }

    IEnumerator HideLaterInternal(float delay)
    {
        yield return new WaitForSeconds(delay);

        Hide();

        _hideLaterCoroutine = null;
    }

    IEnumerator BlinkSequential()
    {
        while (_fadeState == FadeState.Open)
        {
            yield return new WaitForSeconds(2f);

            // Blink coins left to right, but only if there are 8 or fewer coins (otherwise it gets confusing)
            if (_currentCoins <= 8)
            {
                // Sorting a copy by world x gives delays 0, 0.25, 0.5 and so on from the left,
                // leaving _coins unchanged.
                List<BagCoin> coinsLTR = new List<BagCoin>(_coins);
                coinsLTR.Sort((x, y) => x.transform.position.x.CompareTo(y.transform.position.x));

                int c = 0;
                foreach (BagCoin coin in coinsLTR)
                {
                    coin.Blink(c * 0.25f);
                    ++c;
                }
            }
        }

        _blinkCoroutine = null;
    }

    IEnumerator FadeInAndOpen()
    {
        if (_fadeState != FadeState.Hidden)
        {
            _tweenSequence.Kill(false);
        }

        _fadeState = FadeState.FadingIn;
        // OnComplete clears the field, so OnDestroy only kills a sequence still running.
        _tweenSequence = DOTween.Sequence().OnComplete(() => { _tweenSequence = null; });
        _tweenSequence.Insert(0f, back.DOFade(1f, FadeInTime));
        _tweenSequence.Insert(0f, front.DOFade(1f, FadeInTime));
        _tweenSequence.Insert(0f, closed.DOFade(1f, 0.05f)); // make sure the closed bag sprite doesn't appear without the background

        yield return new WaitForSeconds(FadeInTime);

        // Coins appear once the bag is opaque. The bag reaches Open after 0.1+0.2+0.3 = 0.6
        // seconds.
        ShowActiveCoins(true);

        yield return new WaitForSeconds(FadeOutTime);

        _fadeState = FadeState.Opening;
        _tweenSequence = DOTween.Sequence().OnComplete(() => { _tweenSequence = null; });
        _tweenSequence.Insert(0f, closed.DOFade(0f, OpenTime));

        yield return new WaitForSeconds(OpenTime);

        _fadeState = FadeState.Open;

        _blinkCoroutine = StartCoroutine(BlinkSequential());

        _fadeCoroutine = null;
    }

    IEnumerator CloseAndFadeOut()
    {
        if (_fadeState != FadeState.Open)
        {
            _tweenSequence.Kill(false);
        }

        _fadeState = FadeState.Closing;
        _tweenSequence = DOTween.Sequence().OnComplete(() => { _tweenSequence = null; });
        _tweenSequence.Insert(0f, closed.DOFade(1f, CloseTime));

        yield return new WaitForSeconds(CloseTime);

        // Coins are hidden once the closed sprite covers them. The whole close takes about 0.7
        // seconds.
        ShowActiveCoins(false);

        yield return new WaitForSeconds(FadeOutTime);

        _fadeState = FadeState.FadingOut;
        _tweenSequence = DOTween.Sequence().OnComplete(() => { _tweenSequence = null; });
        _tweenSequence.Insert(0f, back.DOFade(0f, FadeOutTime));
        _tweenSequence.Insert(0f, front.DOFade(0f, FadeInTime));
        _tweenSequence.Insert(0f, closed.DOFade(0f, FadeOutTime));

        yield return new WaitForSeconds(FadeOutTime);

        _fadeState = FadeState.Hidden;
        _fadeCoroutine = null;
    }

    void ShowActiveCoins(bool visible)
    {
        for (int c = 0; c < _coins.Count; ++c)
        {
            _coins[c].Show(visible);
        }
    }

    void AddCoins(int amount)
    {
        // If spawning is under way, new coins join its queue instead of starting a second
        // coroutine.
        _currentCoins += amount;

        if (!_addingCoins)
        {
            _coinsToAdd = amount;
            StartCoroutine(AddCoinsOneByOne());
        }
        else
        {
            _coinsToAdd += amount;
        }
    }

    void RemoveCoins(int amount)
    {
        // Queued coins are cancelled first. With 5 queued, removing 7 leaves 0 queued and removes
        // 2 visible coins; removing 3 leaves 2 queued and removes none.
        int difference = Mathf.Max(0, amount - _coinsToAdd);
        _coinsToAdd = Mathf.Max(0, _coinsToAdd - amount);
        if (difference > _coins.Count)
        {
            throw new System.Exception("Removing more than present in bag");
        }

        _currentCoins -= amount;

        for (int c = 0; c < difference; ++c)
        {
            BagCoin last = _coins[_coins.Count - 1];
            _coins.RemoveAt(_coins.Count - 1);
            last.gameObject.SetActive(false);
            _pool.Push(last);
        }
    }

    IEnumerator AddCoinsOneByOne()
    {
        _addingCoins = true;

        // Reread on each pass, so coins added meanwhile extend this loop.
        while (_coinsToAdd > 0)
        {
            SpawnCoin();
            --_coinsToAdd;
            yield return new WaitForSeconds(coinSpawnInterval);
            HideLater(2f);
        }

        _addingCoins = false;
    }

    void SpawnCoin()
    {
        BagCoin coin;
        if (_pool.Count == 0)
        {
            coin = Instantiate(bagCoinPrefab);
            coin.transform.SetParent(transform);
            coin.bag = this;
        }
        else
        {
            coin = _pool.Pop();
        }

        // True for each of the first 8 coins, then only for even counts: the 9th coin (count 8) is
        // true and the 10th (count 9) is false.
        bool firstRowShift = _coins.Count < 8 || (_coins.Count % 2 == 0);

        coin.transform.parent = _container;
        coin.gameObject.SetActive(true);
        coin.transform.localPosition = new Vector3(Random.Range(-0.2f, 0.2f), 1f); // fill in from the top of the bag container and then fall
        // From the 301st coin on, Reset is told to skip detail.
        bool detailed = _coins.Count < OverflowLimit;
        coin.Reset(firstRowShift, _coins.Count, detailed);
        _coins.Add(coin);
    }

    public void CoinFell(BagCoin coin)
    {
        // A fallen coin leaves the list and the count but is not returned to the stack.
        _coins.Remove(coin);
        --_currentCoins;
        player.CoinFellFromBag();
        Managers.stats.SetBool(Stat.CoinFellOut, true);
    }

    void OnDestroy()
    {
        if (_tweenSequence != null)
        {
            _tweenSequence.Kill();
            _tweenSequence = null;
        }
    }
}
