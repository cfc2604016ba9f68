/*
 * Lets the player pay at the beach once a boat has arrived. BoatArrived records the boat, CanPay
 * then allows payment, and Pay sails the boat away and ends the game as won. A shoreline sound
 * starts in Start and stops when the component is disabled.
 */
using UnityEngine;
using Lean;
using DG.Tweening;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class Beach : Payable
{
    [Header("Beach")]
    public AudioEmitter shorelineSound;

    Boat _boat;
    AudioEmitter _shorelineEmitter;

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start ()
    {
        base.Start();

        _shorelineEmitter = shorelineSound.Play(transform.TransformPoint(new Vector3(-4f, 1f)), -1);
    }

    public void BoatArrived(Boat boat)
    {
        _boat = boat;
        _spriteFXs = boat.GetComponentsInChildren<SpriteFX>();
    }

    public void OnDisable()
    {
        if (_shorelineEmitter != null)
        {
            _shorelineEmitter.Stop();
        }
    }

    public override bool CanPay()
    {
        // Payment stays refused until BoatArrived has stored a boat, because Pay dereferences
        // _boat without a check.
        return base.CanPay() && _boat != null;
    }

    public override void Pay()
    {
        _boat.SailAway();
        Deselect();
        Managers.game.EndGame(Game.Result.Won);
	}
}
