/*
 * Handles townsfolk who change profession by being swapped for a pooled object spawned from
 * another prefab. Promote and Demote go through ReplaceBy, which copies position, scale, colors
 * and coins onto the replacement, and then they despawn the old object. Callers must therefore
 * continue with the returned Character. Damage bumps the character and, unless it is inspired, can
 * drop its coins or item and demote it. Grab only holds a Peasant and demotes any other type
 * first. The grabbed and inert flags are persisted through CharacterData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
class CharacterData
{
	public bool isGrabbed;
	public bool inert;
}

[RequireComponent(typeof(Wallet))]
[RequireComponent(typeof(SpriteFX))]
public class Character : MonoBehaviour, IPersistent
{
	public FloatRange bumpForce = new FloatRange(4.5f,5.5f);
	[Range(0f,1f)]
	public float coinDropProbability = 1f;
	public FloatRange dropForce = new FloatRange(2f,4f);
	public Vector2 dropOffset = new Vector2(-0.1f,0.3f);
	public bool dropCoinsBeforeDemote;
	public int demoteAtCoins;
	public bool grabbable = true;
	public DroppableTool dropItem;
	public GameObject transformSparklesPrefab;
	public AudioEmitter spawnSound;

	public event Action OnGrabbed;
	public event Action OnReleased;

	/// <summary>
	/// Maps a dropped tool's tag to the tag of the profession it grants. It is filled in the static
	/// constructor.
	/// </summary>
	static private Dictionary<string,string> Professions;

	private Damageable _damageable;
	private Wallet _wallet;
	private Mover _mover;
	private Rigidbody2D _rigidbody;
	private SpriteFX _spriteFX;
	/// <summary>
	/// Time.time until which damage drops nothing and causes no demotion. For example, Inspire(5)
	/// at time 10 protects until 15.
	/// </summary>
	private float _inspiredUntil;
	/// <summary>
	/// Layer to restore after a grab has switched the object to CollideWithGround. OnDisable also
	/// restores it, so a pooled object comes back on this layer.
	/// </summary>
	private int _originalLayer;
	private Color _skinColor;

	public bool isGrabbed { get; private set; }
	public bool inert { get; private set; }
	public Color skinColor { 
		get {
			return _skinColor;
		}
		set {
			_skinColor = value;
			// Skin color is stored in SpriteFX.recolorB and outfit color in recolorA.
			GetComponent<SpriteFX>().recolorB = _skinColor;
		} 
	}
	public Color outfitColor { 
		get {
			return GetComponent<SpriteFX>().recolorA;
		}
		set {
			GetComponent<SpriteFX>().recolorA = value;
		} 
	}
	
	void Awake()
	{
		_damageable = Require.Component<Damageable>(this);
		_wallet = Require.Component<Wallet>(this);
		_mover = Require.Component<Mover>(this);
		_rigidbody = Require.Component<Rigidbody2D>(this);
		_spriteFX = Require.Component<SpriteFX>(this);
    _originalLayer = gameObject.layer;
	}

	void OnEnable()
	{
		isGrabbed = false;
		inert = false;
		_rigidbody.isKinematic = false;
		_damageable.OnReceiveDamage += HandleOnReceiveDamage;

		// Every enable outside Knights picks a fresh random skin and an outfit for the current
		// tag.
		if (!CompareTag("Knight")) {
			PickSkinColor();
			PickOutfitColor(tag);
		}
	}

  void OnDisable()
  {
    gameObject.layer = _originalLayer;
		_damageable.OnReceiveDamage -= HandleOnReceiveDamage;
  }

  public bool CanBeGrabbedNow()
  {
    return (grabbable && !inert && !isGrabbed);
  }

	public Character Grab()
	{
		// Only a Peasant is actually held: it is stopped, made kinematic and moved to
		// CollideWithGround.
		if (CompareTag("Peasant")) {
		  isGrabbed = true;
      _originalLayer = gameObject.layer;
      if (OnGrabbed != null) OnGrabbed();

      gameObject.layer = LayerMask.NameToLayer("CollideWithGround");
			_mover.Stop();
			_rigidbody.isKinematic = true;
			_rigidbody.velocity = Vector2.zero;
			return this;
		}

		// Any other type loses all its coins and its item and is demoted. Every non-Peasant
		// demotes to a Peasant, so the recursive call grabs that Peasant and returns it in place
		// of this despawned object.
		DropCoins(_wallet.coins);
		DropItem();

		//get demoted character and attempt grab
		Character demotedCharacter = Demote();
		return demotedCharacter.Grab();
	}

	public void Release()
	{
		// Re-parents the character to the world's game layer, resets its rotation and restores the
		// layer saved in Grab.
		transform.SetParent(Managers.world.gameLayer);
		transform.rotation = Quaternion.identity;

		isGrabbed = false;
		_rigidbody.isKinematic = false;
    gameObject.layer = _originalLayer;

		if (OnReleased != null) OnReleased();
	}

	public void BecomeInert()
	{
    gameObject.layer = LayerMask.NameToLayer("CollideWithGround");
		_mover.Stop();
		_rigidbody.isKinematic = true;
		_rigidbody.velocity = Vector2.zero;
		inert = true;
	}

	public void Inspire(float duration)
	{
		_inspiredUntil = Time.time + duration;
		_spriteFX.GlowOverlay(new Color(1f,1f,1f,0.5f), duration);
		UpgradeTransitionFX();
	}

	private void HandleOnReceiveDamage(int damageMultiplier, GameObject damager, DamageSource source)
	{
		//attempt to figure out which way to get bumped
		Vector2 direction;
		bool wasDemoted = false;

		Rigidbody2D damagerRigidbody = damager.GetComponent<Rigidbody2D>();
		// The bump follows the damager's horizontal motion when it is faster than 0.2, and
		// otherwise its facing. Normalizing turns (1, 1) into about (0.707, 0.707).
		if (damagerRigidbody != null && Mathf.Abs(damagerRigidbody.velocity.x) > 0.2){
			direction = new Vector2(Mathf.Sign(damagerRigidbody.velocity.x), 1f);
		}
		else{
			direction = new Vector2(damager.transform.localScale.x, 1f);
		}
		direction.Normalize();

    //drop coin if not inspired
		if (_inspiredUntil < Time.time) {

      //drop coins
			if (dropCoinsBeforeDemote) {
				// Drops up to damageMultiplier coins. If demoteAtCoins or fewer remain afterwards,
				// the character is demoted.
				DropCoins(damageMultiplier);
				if(_wallet.coins <= demoteAtCoins) {
					wasDemoted = true;
				}
			}

			if (dropItem != null) {
				DropItem();
				wasDemoted = true;
			}
		}
		
		//return character if he got demoted, this is dependent on the drop conditions
		GameObject bumpedGO;
		// Demote despawns this object, so the bump, flash and stun go to the replacement instead.
		if (wasDemoted) {
			//lets take the demoted character, object itself will be despawned
			bumpedGO = Demote().gameObject;
		} else {
			//otherwise keep regular
			bumpedGO = gameObject;
		}
		
		bumpedGO.GetComponent<Rigidbody2D>().AddForce(direction * bumpForce.Random(), ForceMode2D.Impulse);
		bumpedGO.GetComponent<Damageable>().HitFlash();

		//stun peasants and turn them away from the hit
		Peasant peasant = bumpedGO.GetComponent<Peasant>();
		if (peasant != null) {
			peasant.Stun(damageMultiplier);
			// The peasant is turned to face against the bump direction.
			peasant.transform.localScale = new Vector3(-1f * Mathf.Sign(direction.x), 1f, 1f);
		}
	}

	private void DropCoins(int numCoins, Vector2? direction = null)
	{
		Vector2 defaultedDirection = direction != null ? (Vector2)direction : new Vector2(UnityEngine.Random.Range(-1f,1f),1f);

		// All coins share one direction, but each gets its own random force. Each attempt succeeds
		// with coinDropProbability, half the dropped coins go into water, and the loop ends early
		// once the wallet is empty.
		if(_wallet.coins > 0) {
			for(int i = 0; i < numCoins; i++) {
				if(UnityEngine.Random.value < coinDropProbability) {
					Coin newCoin = _wallet.DropCoin(defaultedDirection * dropForce.Random(), Droppable.PickUpPolicy.AnybodyExceptDropper);
					if(UnityEngine.Random.value < 0.5f) {
						newCoin.DropInWater();
					}

					if(_wallet.coins == 0)
						break;
				}
			}
		}
	}

	public Droppable DropItem(Vector2? direction = null)
	{
		Vector2 defaultedDirection = direction != null ? (Vector2)direction : new Vector2(UnityEngine.Random.Range(-1f,1f),1f);
		Droppable newDrop = Pool.Spawn<Droppable>(dropItem);
		// The offset's x is mirrored by facing, so the item always leaves from the same side of
		// the body.
		newDrop.Drop(gameObject, defaultedDirection * dropForce.Random(), new Vector2(dropOffset.x * transform.localScale.x, dropOffset.y), Droppable.PickUpPolicy.Anybody);
		return newDrop;
	}


	private void PickSkinColor()
	{
		skinColor = ColorFunctions.RandomSkinColor();
	}

	public void PickOutfitColor(string forTag)
	{
		// Beggars get a hue of 0.08 to 0.12 and a brightness of 0.15 to 0.25. Everyone else gets
		// any hue at a brightness of 0.4 to 0.5. Both use a saturation near 0.25.
		if (forTag == "Beggar") {
			outfitColor = ColorFunctions.HSBToColor(UnityEngine.Random.Range(0.08f, 0.12f), 0.24f, UnityEngine.Random.Range(0.15f, 0.25f), 1f);
		} else {
			outfitColor = ColorFunctions.HSBToColor(UnityEngine.Random.Range(0f, 1f), 0.25f, UnityEngine.Random.Range(0.4f, 0.5f), 1f);
		}
	}

	public Character Promote(DroppableTool tool)
	{
		// Indexing Professions throws KeyNotFoundException for any tool tag that isn't in the
		// table.
		Character newCharacter = Promote(Professions[tool.tag]);
		//if tool was a shield, add a shield to the knight
		Knight knight = newCharacter.GetComponent<Knight>();
		DroppableShield shield = tool as DroppableShield;
		// A Knight receives the tool as its shield when the tool is a DroppableShield, and null
		// otherwise.
		if (knight != null) knight.GrabShield(shield);

		return newCharacter;
	}

	public Character Promote(string newTag)
	{
		//generate new color for this pixel if upgrading from a beggar
		if(tag == "Beggar") {
			PickOutfitColor(newTag);
		}
		
		Character replacement = ReplaceBy(newTag);
    replacement.UpgradeTransitionFX();
		replacement.spawnSound.Play(transform.position);
		Pool.Despawn(gameObject);

		return replacement;
	}

	public Character Demote()
	{
		Character replacement;
		// Peasants become Beggars. Knights and Archers become Peasants with a new outfit, and
		// Knights also get a new skin. Any other tag becomes a Peasant and keeps its copied
		// colors.
		if (CompareTag("Peasant")) {
			replacement = ReplaceBy("Beggar");
			replacement.PickOutfitColor("Beggar");
		} else if (CompareTag("Knight")) {
			replacement = ReplaceBy("Peasant");
			replacement.PickOutfitColor("Peasant");
			replacement.PickSkinColor();
		} else if (CompareTag("Archer")) {
			replacement = ReplaceBy("Peasant");
			replacement.PickOutfitColor("Peasant");
		} else {
			replacement = ReplaceBy("Peasant");
		}
		Pool.Despawn(gameObject);

		return replacement;
	}
	
	public void UpgradeTransitionFX()
	{
		GameObject sparkles = Pool.SpawnGO(transformSparklesPrefab, transform.position + new Vector3(0f, 0.25f, -0.001f), Quaternion.identity, transform.parent, false);
		sparkles.GetComponent<ParticleSystem>().Play();
	}

	private Character ReplaceBy(string newTag)
	{
		// FetchPrefab returns null for any tag it doesn't list.
		Character prefab = FetchPrefab(newTag);
		Character replacement = Pool.Spawn(prefab);
		replacement.transform.parent = transform.parent;
		replacement.transform.position = transform.position;
		replacement.transform.localScale = transform.localScale;

		replacement.skinColor = skinColor;
		replacement.outfitColor = outfitColor;

		Wallet replacementWallet = replacement.GetComponent<Wallet>();
		// The replacement's coin count is set to this character's count.
		replacementWallet.coins = GetComponent<Wallet>().coins;

		return replacement;
	}

	private Character FetchPrefab(string tag)
	{
		switch (tag) {
		case "Beggar": return Managers.holder.beggarPrefab;
		case "Peasant": return Managers.holder.peasantPrefab;
		case "Archer": return Managers.holder.archerPrefab;
		case "Farmer": return Managers.holder.farmerPrefab;
		case "Worker": return Managers.holder.workerPrefab;
		case "Knight": return Managers.holder.knightPrefab;
		default: return null;
		}
	}

	object IPersistent.RetrieveData()
	{
		return new CharacterData { isGrabbed = isGrabbed, inert = inert };
	}

	void IPersistent.ApplyData(object data)
	{
		CharacterData dataObject = (CharacterData)data;
		// Re-applies a saved grab. The character becomes inert when the saved data says so or when
		// it sits under a Boat.
		if (dataObject.isGrabbed) Grab();
		if (dataObject.inert || GetComponentInParent<Boat>() != null) BecomeInert();
	}

	static Character()
	{
		Professions = new Dictionary<string,string>();
		Professions.Add("Scythe", "Farmer");
		Professions.Add("Hammer", "Worker");
		Professions.Add("Bow", "Archer");
		Professions.Add("Shield", "Knight");
	}
}
