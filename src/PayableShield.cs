/*
 * Sells a shield from a banner stand that moves through four statuses. Paying sets Available,
 * which spawns a kinematic shield at shieldPosition linked back to this stand. The shield's
 * callbacks then move the stand to Taken or back to Empty, and a destroyed knight leaves it
 * Broken. Buying is allowed again only from Empty or Broken. The status setter does the visual
 * work for each change, and persistence saves just the status, so restoring it replays that work.
 */
using UnityEngine;
using DG.Tweening;

[System.Serializable]
class PayableShieldData
{
    public PayableShield.Status status;
}

public class PayableShield : Payable, IPersistent
{
    public enum Status
    {
        Empty,
        Available,
        Taken,
        Broken
    }

    [Header("Shield")]
    public DroppableShield shieldPrefab;
    public Transform shieldPosition;
    public Sprite bannerSprite;
    public Sprite bannerSpriteTorn;

    [Header("Links")]
    public Banner banner;

    private Status _status = Status.Empty;
    private SpriteRenderer _bannerRenderer;
    private SpriteFX _bannerSpriteFX;
    
    public bool castleConstructing { get; set; }

    public Side side { get; private set; }
    
    public Color colorA { get { return _bannerSpriteFX.recolorA; } }
    public Color colorB { get { return _bannerSpriteFX.recolorB; } }

    public Status status
    {
        get
        {
            return _status;
        }
        set
        {
            // Side effects run before the new value is stored. Broken swaps only the sprite and
            // leaves the renderer's enabled flag as it was.
            switch (value)
            {
                case Status.Empty:
                    _bannerRenderer.enabled = false;
                    break;
                case Status.Available:
                    _bannerRenderer.enabled = false;
                    MakeAvailable();
                    break;
                case Status.Taken:
                    _bannerRenderer.sprite = bannerSprite;
                    _bannerRenderer.enabled = true;
                    // From() grows the banner from zero height to its current Y scale with a
                    // bounce.
                    banner.transform.DOScaleY(0f, 0.6f).From().SetEase(Ease.OutBounce);
                    break;
                case Status.Broken:
                    _bannerRenderer.sprite = bannerSpriteTorn;
                    break;
            }
            _status = value;
        }
    }

    public override void Awake()
    {
        base.Awake();
        _bannerRenderer = Require.Component<SpriteRenderer>(banner);
        _bannerSpriteFX = Require.Component<SpriteFX>(banner);
        // Needs _bannerRenderer from the lines above, because the setter writes to it.
        status = Status.Empty;
    }
    
    public override void Start()
    {
        base.Start();
        
        // Initialize heraldry, must do this before accessing colorA of banner sprite
        side = (Side)(transform.position.x < Managers.kingdom.campfirePosition ? -1 : 1);
        Color primary = Managers.kingdom.coatOfArms.primaryColor;
        // The banner is solid when the primary colour is dark on the right side or light on the
        // left. For example, grayscale 0.3 on the left gives true XOR true, so it is not solid.
        banner.solid = (primary.grayscale < 0.5f) ^ (side == Side.Left);
        banner.inverted = UnityEngine.Random.value < 0.5f;
        banner.AssignColorAndPattern();
    }

    public override bool CanPay()
    {
        // Blocked while castleConstructing is set, and while a shield is on offer or taken.
        return base.CanPay() && !castleConstructing && (status == Status.Empty || status == Status.Broken);
    }

    public override void Pay()
    {
        status = Status.Available;
    }

    private void MakeAvailable()
    {
        DroppableShield shield = Pool.Spawn(shieldPrefab);
        // Parented to the stand's parent rather than the stand, and made kinematic so it stays at
        // shieldPosition until picked up.
        shield.transform.parent = transform.parent;
        shield.transform.position = shieldPosition.transform.position;
        shield.shieldShop = this;
        shield.dropper = gameObject;
        shield.GetComponent<Rigidbody2D>().isKinematic = true;
        SpriteFX shieldFX = shield.GetComponent<SpriteFX>();
        // Copies the banner's recolours so the shield carries the same heraldry as its stand.
        shieldFX.recolorA = _bannerSpriteFX.recolorA;
        shieldFX.recolorB = _bannerSpriteFX.recolorB;
        shieldFX.BlinkOverlay(new Color(1f, 1f, 1f, .6f));
    }

    public void OnKnightDestroyed()
    {
        status = Status.Broken;
    }

    public void OnShieldTaken()
    {
        status = Status.Taken;
    }

    public void OnShieldDestroyed()
    {
        // If player didn't take the shield, move back to empty status
        if (status == Status.Available)
        {
            status = Status.Empty;
        }
    }
    
    object IPersistent.RetrieveData()
    {
        return new PayableShieldData()
        {
            status = status
        };
    }
    
    void IPersistent.ApplyData(object data)
    {
        PayableShieldData shieldData = data as PayableShieldData;
        // Goes through the setter, so restoring Available spawns a fresh shield and restoring
        // Taken replays the banner bounce.
        status = shieldData.status;
    }
}
