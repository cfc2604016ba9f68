/*
 * Runs a payable shrine whose charge runs from 0 to 3; payments raise it and it drains over
 * in-game days. Update decays the charge every frame, and UpdateCharge redraws the charge pips and
 * flips the charged state. The charged setter lights or puts out the fires, swaps the sprite and
 * reports the deity's status to the kingdom. Only the raw charge is saved, and the next Update
 * rebuilds the charged state and visuals from it.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SpriteFX))]
public class Statue : Payable, IPersistent
{
    public enum Deity
    {
        Archer,
        Worker,
        Knight,
        Farmer
    }

    // ANIM TRIGGERES

    static readonly int APActivate = Animator.StringToHash("Activate");

    // CONSTANTS

    const float MaxCharge = 3;

    // REFERENCES IN INSPECTOR

    [Header("Statue")]
    public Deity deity;
    public Sprite overgrownSprite;
    public Sprite cleanSprite;
    public float chargeDurationInDays;
    public AudioEmitter activateSound;
    public AudioEmitter buffSound;

    [Header("Links")]
    public SpriteFX[] charges;
    public GameObject fireLeft;
    public GameObject fireRight;

    // NON-INSPECTOR FIELDS

    Animator _animator;
    float _currentCharge = 0;
    bool _charged = false;
    Fire[] _fires;
    SpriteRenderer _spriteRenderer;

    public bool charged
    {
        get
        {
            return _charged;
        }

        private set
        {
            // Acting only on a real change keeps the fire, sprite and kingdom updates from
            // repeating.
            if (value != _charged)
            {
                if (value)
                {
                    SetFires(true);
                    _spriteRenderer.sprite = cleanSprite;
                    // Stopping coroutines cancels a pending Overgrow, so a statue recharged within
                    // 20 seconds keeps its clean sprite.
                    StopAllCoroutines();
                }
                else
                {
                    SetFires(false);
                    StartCoroutine(Overgrow());
                }
                Managers.kingdom.SetCharged(deity, value);
                _charged = value;
            }
        }
    }

    public override void Awake()
    {
        base.Awake();
        _spriteRenderer = Require.Component<SpriteRenderer>(this);
        _animator = Require.Component<Animator>(this);
    }

    public override void Start()
    {
        base.Start();
    }

    void SetFires(bool active)
    {
        if (_fires == null)
        {
            _fires = GetComponentsInChildren<Fire>(true);
        }

        foreach (Fire fire in _fires)
        {
            fire.gameObject.SetActive(active);
            if (active)
            {
                fire.StartFire();
            }
        }
    }

    void UpdateCharge()
    {
        for (int i=0; i<MaxCharge; ++i)
        {
            // Each pip shows the part of the charge above its index: a charge of 1.5 gives alphas
            // of 1, 0.5 and -0.5 for the three pips.
            charges[i].alpha = Mathf.Min(1f, _currentCharge - i);
        }

        if (!charged && _currentCharge > 0)
        {
            charged = true;
        }
        else if (charged && _currentCharge <= 0)
        {
            charged = false;
        }
    }

    IEnumerator Overgrow()
    {
        yield return new WaitForSeconds(20);
        _spriteRenderer.sprite = overgrownSprite;
    }

    public override void Pay()
    {
        // Adds one, caps the result at 3 and rounds up: a charge of 0 becomes 1, 0.4 becomes 2 and
        // 2.4 becomes 3.
        int newCharge = Mathf.CeilToInt(Mathf.Min(MaxCharge, _currentCharge + 1));

        // An empty statue plays the activation animation, and a charged one plays the buff clip
        // for its new level.
        if (_currentCharge <= 0)
        {
            _animator.SetTrigger(APActivate);
            activateSound.Play(transform.position);
        }
        else
        {
            buffSound.Play(transform.position, clipIndex: newCharge - 1);
        }

        _currentCharge = newCharge;
        charges[newCharge - 1].BlinkOverlay(new Color(1f, 1f, 1f, 0.6f));
    }

    public override bool CanPay()
    {
        // Payment is refused once the charge reaches 2.5.
        return base.CanPay() && _currentCharge < (MaxCharge - 0.5f);
    }

    public void Update()
    {
        float secondsPerInGameDay = Managers.director.secondsPerInGameHour * 24;
        // One unit of charge drains per chargeDurationInDays in-game days; with 10 seconds per
        // hour and a duration of 1 day, a unit lasts 240 seconds.
        _currentCharge -= Time.deltaTime / (secondsPerInGameDay * chargeDurationInDays);
        _currentCharge = Mathf.Max(0, _currentCharge);
        UpdateCharge();
    }

    #region Data

    object IPersistent.RetrieveData()
    {
        return new StatueData { currentCharge = _currentCharge };
    }

    void IPersistent.ApplyData(object data)
    {
        StatueData statueData = (StatueData)data;
        _currentCharge = statueData.currentCharge;
    }

    #endregion
}

[System.Serializable]
internal class StatueData
{
    public float currentCharge;
}
