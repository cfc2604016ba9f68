/*
 * Base class for anything the player can spend coins on. It follows the tutorial's per-tag
 * permission, lays out pooled coin indicators above the object in one or two arched rows, and
 * drives the glow, highlight children and particles. Select rebuilds the indicators if needed and
 * starts a glow that fades to 20% over 8 s. Deselect clears it, and TransactionComplete plays a
 * sound, records the spend and calls the subclass's Pay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public abstract class Payable : MonoBehaviour {

	public virtual bool CanPay() {
		return _allowPayment;
	}

	[Header("Payable")]
	public int price = 1;
	public Vector2 floatingCoinPosition = new Vector2(0,2.8f);
	public float floatingCoinSpacing = 0.4f;

	public PoolSpawner particleSpawner;

	public bool glowOnSelect = true;
	public Color glowColor = new Color(1,206f / 255f,78f / 255f,0);

	public AudioEmitter soundOnPay;

	protected List<GameObject> _highlightObjects;
	protected List<SpriteRenderer> _coinIndicators;
	private bool _allowPayment = true;
	private ParticlePlayground.PlaygroundParticlesC _particles;
	protected SpriteFX[] _spriteFXs;
	private Coroutine _fadeRoutine;
	public bool selected { get; private set; }

	public static bool DebugDisableHighlights { get; set; }

	public virtual void Awake() {
		_coinIndicators = new List<SpriteRenderer>();
		// This is a static event, so OnDestroy has to unsubscribe or the handler keeps referencing
		// this object.
		TutorialManager.OnPayableEnabledChange += HandleOnPayableEnabledChange;

		if(Managers.tutorial != null) {
			_allowPayment = Managers.tutorial.IsPayableEnabled(tag);
		} else {
			_allowPayment = true;
		}

		Require.Component<Collider2D>(this);

		if(glowOnSelect) {
			_spriteFXs = Require.ComponentsInChildren<SpriteFX>(this,false);
		} else {
			_spriteFXs = new SpriteFX[0];
		}
	}

	public virtual void Start() {
		FindHighlightObjects();
	}

	private void AddCoinIndicators() {
		_coinIndicators.Clear();
		// One pooled indicator per unit of price, converted to local space with a small z nudge
		// and started inactive. The highlight list is rebuilt afterwards from the direct children.
		for(int i = 0; i < price; ++i) {
			var coin = Pool.Spawn<SpriteRenderer>(Managers.holder.coinIndicator);
			coin.transform.parent = transform;

			var pos = transform.InverseTransformPoint(FloatingCoinPosition(i));
			pos.z += 0.005f;
			coin.transform.localPosition = pos;
			coin.transform.localScale = Vector3.one;
			coin.gameObject.SetActive(false);
			_coinIndicators.Add(coin);
		}
		FindHighlightObjects();
	}

	/// <summary>
	/// Returns the old indicators to the pool and removes them from the highlight list, so a
	/// changed price gets a fresh set.
	/// </summary>
	protected void RepositionCoinIndicators() {
		foreach(SpriteRenderer r in _coinIndicators) {
			GameObject g = r.gameObject;
			Pool.Despawn(g);
			_highlightObjects.Remove(g);
		}
		_coinIndicators.Clear();
		AddCoinIndicators();
	}

	private void FindHighlightObjects() {
		_highlightObjects = new List<GameObject>();
		foreach(Transform t in transform) {
			if(t.CompareTag("PayableHighlight")) {
				_highlightObjects.Add(t.gameObject);
				t.gameObject.SetActive(false);
			}
		}
	}

	private void HandleOnPayableEnabledChange() {
		_allowPayment = Managers.tutorial.IsPayableEnabled(this.tag);
	}

	public abstract void Pay();

	public virtual Vector3 FloatingCoinPosition(int index) {
		var p = transform.TransformPoint(floatingCoinPosition);
		// Up to six coins fit in one row. From seven coins on, the lower row takes the extra coin
		// and the second row sits 0.4 higher. For price 7: half is 4 and others is 3, so index 5
		// is slot 1 of the upper row.
		if(price < 7) {
			p += FloatingCoinInRow(index,price);
		} else {
			int half = Mathf.CeilToInt(price / 2f);
			int others = price - half;
			if(index < half) {
				p += FloatingCoinInRow(index,half);
			} else {
				p += FloatingCoinInRow(index - half,others);
				p.y += 0.4f;
			}
		}
		return p;
	}

	/// <summary>
	/// Centres the row on zero and dips its ends by 0.3·(cos x − 1). With spacing 0.4 and three
	/// coins, x is -0.4, 0 and 0.4, and the outer two drop about 0.024 before snapping to pixels.
	/// </summary>
	private Vector3 FloatingCoinInRow(int index,int numInRow) {
		float rowWidth = floatingCoinSpacing * (numInRow - 1);
		float x = -0.5f * rowWidth + index * floatingCoinSpacing;
		return Dejiggler.RoundToPixels(new Vector3(x,0.3f * (Mathf.Cos(x) - 1),- 0.01f));
	}

	public void Select() {
		selected = true;

		// Indicators are rebuilt only when missing or when their count no longer matches the
		// price.
		if(_coinIndicators == null || _coinIndicators.Count != price) {
			RepositionCoinIndicators();
		}

		if(DebugDisableHighlights) { return; }

		// Particles spawn once per selection and loop until Deselect.
		if(particleSpawner != null && _particles == null) {
			_particles = particleSpawner.Spawn().GetComponent<ParticlePlayground.PlaygroundParticlesC>();
			_particles.Emit(true);
			_particles.loop = true;
		}

		foreach(GameObject g in _highlightObjects) {
			g.SetActive(true);
		}

		foreach(SpriteFX s in _spriteFXs) {
			s.overlay = glowColor;
		}

		if(_fadeRoutine != null) {
			StopCoroutine(_fadeRoutine);
		}
		_fadeRoutine = StartCoroutine(FadeSelection());

	}

	private IEnumerator FadeSelection(float fadetime = 8) {
		float elapsed = 0;
		
		while(elapsed < fadetime) {
			elapsed += Time.deltaTime;
			yield return null;

			// At 4 s of 8, amount is 0.5·0.8+0.2 = 0.6, which scales the glow alpha and sets the
			// indicator alpha.
			float amount = ((1 - (elapsed / fadetime)) * 0.8f) + 0.2f;
			foreach(SpriteFX s in _spriteFXs) {
				s.overlayAlpha = glowColor.a * amount;
			}
			foreach(SpriteRenderer r in _coinIndicators) {
				r.color = new Color(1,1,1,amount);
			}
		}

		_fadeRoutine = null;
	}

	public void Highlight() {
		if(DebugDisableHighlights) { return; }

		// Stops the selection fade, then after 0.15 s flashes only the sprites that are active.
		if(_fadeRoutine != null) {
			StopCoroutine(_fadeRoutine);
		}

		if(glowOnSelect) {
			StartCoroutine(HighlightInternal());
		}
	}

	private IEnumerator HighlightInternal() {
		yield return new WaitForSeconds(0.15f);

		foreach(SpriteFX s in _spriteFXs) {
			if(s.gameObject.activeInHierarchy) {
				s.FlashOverlay(0.45f,0.3f,glowColor);
			}
		}
	}

	public void Deselect() {
		selected = false;

		if(_fadeRoutine != null) {
			StopCoroutine(_fadeRoutine);
		}

		if(_particles != null) {
			_particles.Emit(false);
			_particles.loop = false;
			_particles = null;
		}

		foreach(GameObject g in _highlightObjects) {
			g.SetActive(false);
		}

		if(glowOnSelect) {

			foreach(SpriteFX s in _spriteFXs) {
				s.overlayAlpha = 0;
			}
		}
	}

	public void TransactionComplete() {
		if(soundOnPay != null) {
			soundOnPay.Play(transform.position);
		}
		// Records price as coins spent before handing off to the subclass's Pay.
		Managers.stats.Increment(Stat.CoinsSpent,price);
		Pay();
	}

	public virtual void OnDestroy() {
		TutorialManager.OnPayableEnabledChange -= HandleOnPayableEnabledChange;
	}

	/// <summary>
	/// In the editor, draws one wire sphere slightly above each coin slot.
	/// </summary>
	public virtual void OnDrawGizmos() {
		Gizmos.color = Color.yellow;
		for(int i = 0; i < price; ++i) {
			var p = FloatingCoinPosition(i);
			p.y += 0.15625f;
			Gizmos.DrawWireSphere(p,0.16f);
		}
	}
}
