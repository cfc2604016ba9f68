/*
 * Drives a teleporter exit the player steers sideways before landing. It appears with a staged
 * fade, takes over input and the camera, and either drops the player at its position or gives up
 * on a timer. Awake starts the fade-in. Initialize then records the player and the entrance it
 * came from, routes input here and starts the countdown. ReceiveInput uses Time.deltaTime, so it
 * expects one call per frame. It ends through DoTeleport when the button is pressed, or through
 * AbortTeleport when time runs out. Both return input and the camera to the player, and both call
 * FadeOutAndDestroy.
 */
using DG.Tweening;
using UnityEngine;

public class TeleporterExit : MonoBehaviour, IControllable {
  [Header("Prefabs")]
  public TeleporterRift teleporterRiftPrefab;

  [Header("Links")]
  public SpriteRenderer[] rings;
  public SpriteRenderer holeSprite;
  public Transform maskGroup;
  public float timeout;
  public AnimationCurve timeoutFlashAlpha;
  public AudioEmitter exitSound;
  public AudioEmitter whooshSound;
  public PoolSpawner sparksSpawner;
  public SpriteFX flash;

  public float moveSpeed = 10f;
  public float acceleration = 1f;

  private Rigidbody2D _rigidbody;

  private Player _player;
  private PayableTeleporter _entrance;
  private float _timeRemaining;
  private AudioEmitter _whooshEmitter;

  private Tweener _tweener;
  private Tweener[] _tweenerRings;

  /// <summary>
  /// FadeIn runs here, before Initialize, so _tweenerRings is sized here first.
  /// </summary>
  public void Awake() {
    _rigidbody = Require.Component<Rigidbody2D>(this);
    _tweenerRings = new Tweener[rings.Length];
    FadeIn();
  }

  public void Initialize(Player player, PayableTeleporter entrance) {
    _player = player;
    _entrance = entrance;

    // Only the height follows the player; x stays where the exit was placed, and z takes the
    // player's y rather than its z.
    Vector3 position = transform.position;
    position.y = player.transform.position.y;
    position.z = player.transform.position.y;
    transform.position = position;

    Managers.game.SendInputTo(this);
    
    Camera.main.GetComponent<MainCamera>().SetTarget(gameObject, false, false);

    _timeRemaining = timeout;

    _whooshEmitter = whooshSound.Play(transform.position);
  }

  private void FadeIn() {
    maskGroup.DOScaleX(2f, 0.5f).From();
    maskGroup.DOScaleY(2f, 0.5f).From();
    _tweener = holeSprite.DOFade(0f, 0.8f).From().OnComplete(() => { _tweener = null; });
    
    // Rings are hidden, then restored to their own alpha one after another: with a delay of
    // (i+1)*0.4 s, ring 0 starts at 0.4 s and ring 2 at 1.2 s. tweenerIndex copies i so each
    // callback clears its own slot.
    for (int i = 0; i < rings.Length; i++) {
      Color color = rings[i].color;
      float alpha = rings[i].color.a;
      color.a = 0f;
      rings[i].color = color;

      int tweenerIndex = i;
      _tweenerRings[i] = rings[i].DOFade(alpha, 0.8f).SetDelay((i+1)*0.4f).OnComplete(() => { _tweenerRings[tweenerIndex] = null; });
    }
  }

  private void FadeOutAndDestroy() {
    maskGroup.DOScaleX(2f, 1.5f);
    maskGroup.DOScaleY(2f, 1.5f);
    _tweener = holeSprite.DOFade(0f, 0.4f).OnComplete(() => { _tweener = null; });

    _tweenerRings = new Tweener[rings.Length];
    
    // With delay i*0.4 s ring 0 fades at once; with three rings the last finishes at 0.8+0.8 = 1.6
    // s, before the object is destroyed at 2.1 s.
    for (int i = 0; i < rings.Length; i++) {
      int tweenerIndex = i;
      _tweenerRings[i] = rings[i].DOFade(0f, 0.8f).SetDelay(i*0.4f).OnComplete(() => { _tweenerRings[tweenerIndex] = null; });
    }

    Destroy(gameObject, 2.1f);
  }

  public void ReceiveInput(Rewired.Player rewiredPlayer) {
    for (int i = 0; i < rings.Length; i++) {
      rings[i].transform.Rotate(0f, 0f, -(15f + 10*i)*Time.deltaTime);
    }

    // Rounding turns the raw axis into -1, 0 or 1, so 0.4 counts as no input and 0.6 as a full
    // push.
    int axis = Mathf.RoundToInt(rewiredPlayer.GetAxisRaw(0));
    bool button = rewiredPlayer.GetButtonDown(1);

    // Velocity.x moves toward plus or minus moveSpeed by acceleration per second and stops there;
    // with the defaults 10 and 1, full speed from rest takes 10 s.
    if (axis != 0) {
      Vector2 velocity = _rigidbody.velocity;
      float targetSpeed = moveSpeed * axis;
      if (targetSpeed > 0f) {
        velocity.x = Mathf.Min(targetSpeed, velocity.x + acceleration * Time.deltaTime);
      } else {
        velocity.x = Mathf.Max(targetSpeed, velocity.x - acceleration * Time.deltaTime);
      }
      _rigidbody.velocity = velocity;
    } else {
      // With no direction, speed drops by a fifth on each call, e.g. 5 to 4 to 3.2.
      _rigidbody.velocity *= 0.8f;
    }

    if (button) {
      DoTeleport();
    }

    _timeRemaining -= Time.deltaTime;
    // The curve is read at minus the remaining time, e.g. at -3 with 3 s left, reaching 0 at
    // expiry.
    flash.alpha = timeoutFlashAlpha.Evaluate(-_timeRemaining);
    if (_timeRemaining <= 0f) {
      AbortTeleport();
    }
  }

  public void DoTeleport() {
    _player.transform.position = transform.position;
    Managers.game.SendInputTo(_player);
    _player.TeleportFlash();

    Camera.main.GetComponent<MainCamera>().SetTarget(_player.gameObject, false, true);

    // Looks in a 2 by 1 box, from 1 unit left to 1 unit right and up to 1 unit above the exit, for
    // anything on the Payable layer; a rift is left only where none is found.
    Vector3 cornerA = transform.position - new Vector3(1f, 0);
    Vector3 cornerB = transform.position + new Vector3(1f, 1f);

    Collider2D collider = Physics2D.OverlapArea(cornerA, cornerB, LayerMask.GetMask("Payable"));

    if (collider == null) {
      TeleporterRift rift = Instantiate(teleporterRiftPrefab);
      // Parenting to the exit's parent rather than the exit keeps the rift alive when the exit
      // destroys itself.
      rift.transform.SetParent(transform.parent);
      rift.transform.position = transform.position;
      rift.CreatedByTeleporter(_entrance);
    }

    exitSound.Play(transform.position);
    _whooshEmitter.FadeOut(0.8f);

    sparksSpawner.Spawn();

    FadeOutAndDestroy();
  }

  public void ReleaseInput() {
    _rigidbody.velocity = Vector2.zero;
  }

  public void AbortTeleport() {
    Managers.game.SendInputTo(_player);
    Camera.main.GetComponent<MainCamera>().SetTarget(_player.gameObject, false, true);

    FadeOutAndDestroy();
  }

  private void OnDestroy() {
    // OnComplete callbacks null these fields, so only tweens still running are killed here.
    if (_tweener != null) {
      _tweener.Kill();
      _tweener = null;
    }

    if (_tweenerRings != null) {
      for (int i = 0; i < _tweenerRings.Length; i++) {
        if (_tweenerRings[i] != null) {
          _tweenerRings[i].Kill();
          _tweenerRings[i] = null;
        }
      }
    }
  }
}
