using UnityEngine;

/// <summary>
/// The ruler's riding, coins and payables: the ruler's own trigger, the standard horse's riding
/// values, the special steeds (each with its ability, and the animation event that raises it),
/// the steed spawn and the block that holds it, the touch controls' gesture sizes, and what makes
/// an object payable.
/// </summary>
public static class RulerContent
{
	/// <summary>
	/// The steed's Speed from which its placeholder animator plays the gallop, whose event swings
	/// the ability (between the walking 1.5 and the galloping 5).
	/// </summary>
	const float GallopAnimationSpeed = 3f;

	public static Steed charger;
	public static Steed stag;
	public static Steed goldHorse;
	public static Steed brightHorse;
	public static Steed reindeer;
	public static SteedSpawn steedSpawn;
	public static SteedSpawn reindeerSpawn;

	static GameObject _payableParticles;
	static RuntimeAnimatorController _steedAnimations;

	/// <summary>
	/// The ruler's own trigger (coins, taxes, crown) and solid body (the ridden steed's is off), the
	/// torch's darkness, the coins' pick-up waits, and the steeds and their spawns.
	/// </summary>
	public static void Register()
	{
		var player = GameAssets.player;
		player.torchBrightnessThreshold = 0.4f;
		var trigger = player.gameObject.AddComponent<BoxCollider2D>();
		trigger.isTrigger = true;
		trigger.size = new Vector2(1f, 2f);
		trigger.offset = new Vector2(0f, 1f);
		var body = SceneKit.Make("Physical Collider", player.gameObject, typeof(BoxCollider2D));
		body.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		body.GetComponent<BoxCollider2D>().size = new Vector2(1f, 0.5f);
		body.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 0.25f);

		var coin = GameAssets.coin;
		coin.nobodyCooldown = 1f;
		coin.exceptDropperCooldown = 10f;
		coin.onlyReceiverCooldown = 5f;

		_payableParticles = SceneKit.Prefab("Payable Particles", typeof(ParticlePlayground.PlaygroundParticlesC));
		_steedAnimations = new RuntimeAnimatorController();
		_steedAnimations.events.Add(new AnimatorEventEntry { trigger = "Speed", above = GallopAnimationSpeed, delay = 0.5f, method = "OnAnimTriggerAbility" });

		Riding(GameAssets.horse);

		charger = Special("Charger");
		charger.attacksWhileRunning = true;
		charger.hitBox = new Rect(0f, 0f, 1.5f, 2f);
		charger.attackDamage = 1;
		charger.attackStaminaCost = 0.1f;

		stag = Special("Stag");
		stag.attractsDeer = true;

		goldHorse = Special("Gold Horse");
		goldHorse.poopCoinsWhenEating = 3;

		brightHorse = Special("Bright Horse");
		brightHorse.inspireCitizens = true;
		brightHorse.inspiredDuration = 10f;
		brightHorse.inspiredRange = 5f;

		reindeer = Special("Reindeer");

		steedSpawn = Spawn("Steed Spawn", charger, stag, goldHorse, brightHorse);
		reindeerSpawn = Spawn("Reindeer Spawn", reindeer);
	}

	/// <summary>
	/// What a steed needs to be ridden and bought: stamina that runs out at a gallop, a slower
	/// pace in the forest, the payable layer for when it is free, and its links (feet, breath puff,
	/// brake dust, inspire glow).
	/// </summary>
	static void Riding(Steed steed)
	{
		steed.gameObject.layer = LayerMask.NameToLayer(Layers.Payable);
		steed.forestSpeedMultiplier = 0.7f;
		steed.runStaminaRate = -0.2f;
		steed.GetComponent<Animator>().runtimeAnimatorController = _steedAnimations;
		steed.frontFoot = SceneKit.Make("Front Foot", steed.gameObject).transform;
		steed.frontFoot.localPosition = new Vector3(0.5f, 0f, 0f);
		steed.backFoot = SceneKit.Make("Back Foot", steed.gameObject).transform;
		steed.backFoot.localPosition = new Vector3(-0.5f, 0f, 0f);
		steed.breathPuff = SceneKit.Make("Breath Puff", steed.gameObject, typeof(SpriteRenderer), typeof(Animator)).GetComponent<Animator>();
		steed.brakeDust = SceneKit.Make("Brake Dust", steed.gameObject, typeof(SpriteRenderer));
		steed.brakeDust.SetActive(false);
		steed.inspireAnimator = SceneKit.Make("Inspire", steed.gameObject, typeof(SpriteRenderer), typeof(Animator)).GetComponent<Animator>();
		Payable(steed);
	}

	/// <summary>
	/// A steed that waits in a spawn for a ruler to buy it.
	/// </summary>
	static Steed Special(string name)
	{
		var steed = GameAssets.Steed(name, "Prefabs/Steeds/" + name);
		steed.price = 4;
		Riding(steed);
		return steed;
	}

	/// <summary>
	/// A spot where one steed of the given kinds appears, saved so it spawns only once.
	/// </summary>
	static SteedSpawn Spawn(string name, params Steed[] steeds)
	{
		var go = SceneKit.Prefab(name, typeof(Animator));
		var spawn = go.AddComponent<SteedSpawn>();
		spawn.amount = 1;
		spawn.steeds = steeds;
		var persistent = go.AddComponent<Persistent>();
		persistent.path = "Prefabs/Objects/" + name;
		SceneKit.LinkPlaceholders(go);
		EngineHost.RegisterResource(persistent.path, go);
		return spawn;
	}

	/// <summary>
	/// Makes a payable selectable where the ruler stands: on the Payable layer, with the particles
	/// it shows while selected.
	/// </summary>
	public static void Payable(Payable payable)
	{
		payable.gameObject.layer = LayerMask.NameToLayer(Layers.Payable);
		if (payable.particleSpawner == null) {
			payable.particleSpawner = SceneKit.Make("Particle Spawner", payable.gameObject).AddComponent<PoolSpawner>();
			payable.particleSpawner.prefab = _payableParticles;
		}
	}

	/// <summary>
	/// A wallet takes the coins it touches and a citizen throws its taxes to the ruler it touches.
	/// </summary>
	public static void SetLayerCollisions()
	{
		int player = LayerMask.NameToLayer(Layers.Player);
		Physics2D.IgnoreLayerCollision(player, LayerMask.NameToLayer(Layers.Coins), false);
		Physics2D.IgnoreLayerCollision(player, LayerMask.NameToLayer(Layers.Citizens), false);
	}

	/// <summary>
	/// Gesture sizes: the top-left tenth of the screen opens the menu, a finger moved a fifth of
	/// an inch walks and three fifths gallops, and a tap is a touch of at most a quarter second.
	/// </summary>
	public static void Touch(TouchControls touch)
	{
		touch.menuRegionWidth = 0.1f;
		touch.deadzoneInnerInches = 0.2f;
		touch.deadzoneOuterInches = 0.6f;
		touch.tapMaxDuration = 0.25f;
		touch.tapRadius = 0.5f;
		touch.maxCoinPickupDistance = 3f;
	}

	/// <summary>
	/// The steeds' block, just right of the starting area: a spawn of one of the special steeds.
	/// </summary>
	public static void BuildBlocks(GameObject root)
	{
		var block = BlocksScene.Block("Steeds", root, LevelBlockGroup.Steeds, 3);
		block.side = LevelBlockSide.Right;
		block.minDistance = 0f;
		block.maxDistance = 0.05f;
		var game = BlocksScene.GameLayer(block);
		BlocksScene.Place(Object.Instantiate(steedSpawn).gameObject, game, 0f).name = steedSpawn.name;
	}
}
