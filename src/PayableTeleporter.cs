/*
 * Pairs two teleporter pads. Paying an unlinked pad spawns a TeleporterExit at it for the player,
 * and paying a linked pad moves the player to its partner's x position. Link sets both directions
 * of the pairing. Each use starts a cooldown coroutine on the pads involved; it turns off the
 * particles, loop sound and surface, and turns them back on once time runs out and the partner is
 * active. Cooldown and link survive saves through IPersistent.
 */
using System;
using System.Collections;
using DG.Tweening;
using ParticlePlayground;
using UnityEngine;

[Serializable]
public class PayableTeleporterData
{
    public float cooldownRemaining;
    public PersistentObjectLink linkedTo;
}

public class PayableTeleporter : Payable, IPersistent
{
    [Header("Teleporter")]
    public float cooldown = 50f;
    public TeleporterExit teleporterExitPrefab;
    public AudioEmitter loopSound;
    
    [Header("Links")]
    public PlaygroundParticlesC particles;
    public SpriteFX surface;
    public SpriteRenderer ring;
    public PoolSpawner sparksSpawner;

    private PayableTeleporter _linkedTo;
    private float _cooldownRemaining;
    /// <summary>
    /// Held so ResetCooldown can stop a running countdown, keeping one countdown per pad.
    /// </summary>
    private IEnumerator _cooldownCoroutine;
    private AudioEmitter _loopEmitter;
    private Tweener _tweener;

    public override void Start()
    {
        base.Start();
        _loopEmitter = loopSound.Play(transform.position, -1);
    }
    
    public override void OnDestroy()
    {
        base.OnDestroy();
        // Skipped while quitting. The emitter is null during a cooldown, because CooldownInternal
        // stops and clears it.
        if(Managers.game.state != Game.State.Quitting && _loopEmitter != null)
            _loopEmitter.Stop();
        
        if (_tweener != null)
        {
            _tweener.Kill();
            _tweener = null;
        }
    }
    
    public override bool CanPay()
    {
        // Make sure that our exit is still active, or this will deactivate
        if (_linkedTo != null && !_linkedTo.gameObject.activeSelf)
            return false;

        // Cooldown from previous usage
        return _cooldownRemaining <= 0f && base.CanPay();
    }

    public override void Pay()
    {
        Deselect();
        
        if (_linkedTo != null)
        {
            // The partner also resets its own cooldown inside TeleportPlayer, so both pads go
            // quiet after a jump.
            _linkedTo.TeleportPlayer(Managers.kingdom.player);
        }
        else
        {
            TeleporterExit exit = Instantiate(teleporterExitPrefab);
            exit.transform.SetParent(transform.parent);
            exit.transform.position = transform.position;
            exit.Initialize(Managers.kingdom.player, this);
        }

        ResetCooldown(cooldown);
        
        ring.transform.localScale = Vector3.one;
        ring.transform.DOScaleX(2, 0.4f);
        ring.transform.DOScaleY(2, 0.4f);
        // From() starts the ring at alpha 0.6 and fades to its current alpha while it scales from
        // 1 to 2.
        _tweener = ring.DOFade(0.6f, 0.4f).From().OnComplete(
            () =>
            {
                _tweener = null;
            });
    }

    /// <summary>
    /// Called on the exit pad with the entrance as argument; only the entrance's cooldown is reset
    /// here.
    /// </summary>
    public void Link(PayableTeleporter entrance)
    {
        entrance.ResetCooldown(cooldown);
        
        entrance._linkedTo = this;
        _linkedTo = entrance;
    }

    public void TeleportPlayer(Player player)
    {
        Vector3 playerPos = player.transform.position;
        // Only x changes; the player's y and z are kept.
        playerPos.x = transform.position.x;
        player.transform.position = playerPos;

        ring.transform.localScale = Vector3.one;
        ring.transform.DOScaleX(2, 0.4f);
        ring.transform.DOScaleY(2, 0.4f);
        _tweener = ring.DOFade(0.6f, 0.4f).From().OnComplete(
            () =>
            {
                _tweener = null;
            });
        
        player.TeleportFlash();

        sparksSpawner.Spawn();

        ResetCooldown(cooldown);
    }

    public void Update()
    {
        // Spins the surface at 20 degrees per second, independent of frame rate.
        surface.transform.Rotate(0f, 0f, Time.deltaTime * 20f);
    }

    private void ResetCooldown(float cooldownRemaining)
    {
        if (_cooldownCoroutine != null)
            StopCoroutine(_cooldownCoroutine);
        _cooldownRemaining = cooldownRemaining;
        StartCoroutine(_cooldownCoroutine = CooldownInternal());
    }
    
    private IEnumerator CooldownInternal()
    {
        particles.Emit(false);
        if(_loopEmitter != null)
        {
            _loopEmitter.Stop();
            _loopEmitter = null;
        }
        surface.FadeOut(0.1f);
        // Also holds while a linked partner is inactive, even after the time has run out, so the
        // effects stay off for a pad whose partner is gone.
        while (_cooldownRemaining > 0 || (_linkedTo != null && !_linkedTo.gameObject.activeSelf))
        {
            _cooldownRemaining -= Time.deltaTime;

            yield return null;
        }
        surface.FadeTo(0.5f, 0.21f);
        particles.Emit(true);
        _loopEmitter = loopSound.Play(transform.position, -1);
    }
    
    object IPersistent.RetrieveData()
    {
        return new PayableTeleporterData()
        {
            cooldownRemaining = _cooldownRemaining,
            linkedTo = new PersistentObjectLink(_linkedTo)
        };
    }
    
    void IPersistent.ApplyData(object data)
    {
        PayableTeleporterData teleporterData = (PayableTeleporterData)data;
        // This prevents a bug where you could repeatedly load the game to fully "charge" the teleporters
        if (teleporterData.cooldownRemaining > 0)
        {
            ResetCooldown(teleporterData.cooldownRemaining);
        }

        _linkedTo = teleporterData.linkedTo.GetComponent<PayableTeleporter>();
    }
}
