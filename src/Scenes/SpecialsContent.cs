using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The statues, hermits and their buildings, the merchant and the chest, the dog, the catapult
/// workshop, the teleporters and the seasonal content: their placeholder prefabs, each registered
/// at its Resources path, and the level blocks that hold them.
/// </summary>
public static class SpecialsContent
{
	public static Dog dog;
	public static Coin present;
	public static GameObject workshop;
	public static GameObject teleporterRift;

	static Statue[] _statues;
	static Cabin[] _cabins;
	static PayableUpgrade _hermitSite;
	static MerchantSpawner _merchantSpawner;
	static Chest _chest;
	static DogSpawn _dogSpawn;
	static ChristmasTree _christmasTree;
	static PayableXbox _xbox;
	static GameObject _santaHouse;
	static GameObject _snowman;
	static GameObject _effect;
	static TowerKnight _knightTower;

	public static void Register()
	{
		_effect = SceneKit.Prefab("Dust", typeof(SpriteRenderer));

		_statues = new Statue[4];
		foreach (Statue.Deity deity in Enum.GetValues(typeof(Statue.Deity))) {
			_statues[(int)deity] = NewStatue(deity);
		}

		var ballista = Persist(SceneKit.Prefab("Ballista Tower", typeof(SpriteRenderer), typeof(Tower)), "Prefabs/Buildings/Ballista Tower");
		ballista.GetComponent<Tower>().level = 1;
		var bakery = Persist(SceneKit.Prefab("Bakery", typeof(SpriteRenderer), typeof(Baker)), "Prefabs/Buildings/Bakery");
		var knightTower = Persist(SceneKit.Prefab("Knight Tower", typeof(SpriteRenderer), typeof(TowerKnight)), "Prefabs/Buildings/Knight Tower");
		_knightTower = knightTower.GetComponent<TowerKnight>();
		_cabins = new[] {
			NewCabin("Ballista", Tags.HermitBallista),
			NewCabin("Baker", Tags.HermitBaker),
			NewCabin("Knight", Tags.HermitKnight)
		};
		_hermitSite = Payable("Hermit Site", 2f, 1f).AddComponent<PayableUpgrade>();
		_hermitSite.passengerUpgrades = new[] {
			new RequireTagUpgrade { tag = Tags.HermitBallista, prefab = ballista },
			new RequireTagUpgrade { tag = Tags.HermitBaker, prefab = bakery },
			new RequireTagUpgrade { tag = Tags.HermitKnight, prefab = knightTower }
		};
		Persist(_hermitSite.gameObject, "Prefabs/Buildings/Hermit Site");

		_merchantSpawner = NewMerchantSpawner();
		_chest = NewChest();
		dog = NewDog();
		_dogSpawn = NewDogSpawn();
		workshop = NewWorkshop();
		teleporterRift = NewRift(NewTeleporter());
		present = NewPresent();
		_christmasTree = NewChristmasTree();
		_santaHouse = Decoration("Santa House", 4f, 3f);
		_snowman = Decoration("Snowman", 1f, 2f);
		_xbox = NewXbox();
	}

	/// <summary>
	/// The prefabs the Holder links: the dog that comes along to the next land and the Christmas
	/// present; and the town's shield shop, which the hermit's knight tower puts up.
	/// </summary>
	public static void LinkHolder(Holder holder)
	{
		_knightTower.shieldShopPrefab = TownContent.shieldShop;
		holder.dogPrefab = dog;
		holder.christmasPresentPrefab = present;
	}

	/// <summary>
	/// One block per group: the statues, the hermits' cabins with a site for their buildings, the
	/// chest, the merchant's spawner near the town (with the Xbox easter egg), the dog's cage and
	/// the three Christmas blocks, the Santa house holding the ruler's reindeer spawn.
	/// </summary>
	public static void BuildBlocks(GameObject root)
	{
		var statues = BlocksScene.GameLayer(BlocksScene.Block("Statues", root, LevelBlockGroup.Statues, 4));
		for (int i = 0; i < _statues.Length; i++) {
			Put(_statues[i].gameObject, statues, -6f + 4f * i);
		}

		var hermits = BlocksScene.GameLayer(BlocksScene.Block("Hermits", root, LevelBlockGroup.Hermits, 4));
		for (int i = 0; i < _cabins.Length; i++) {
			Put(_cabins[i].gameObject, hermits, -6f + 4f * i);
		}
		Put(_hermitSite.gameObject, hermits, 6f);

		Put(_chest.gameObject, BlocksScene.GameLayer(BlocksScene.Block("Chest", root, LevelBlockGroup.Chest, 1)), 0f);

		var merchantBlock = BlocksScene.Block("Merchant", root, LevelBlockGroup.Merchant, 2);
		merchantBlock.maxDistance = 0.2f;
		var merchant = BlocksScene.GameLayer(merchantBlock);
		Put(_merchantSpawner.gameObject, merchant, -2f);
		Put(_xbox.gameObject, merchant, 2f);

		Put(_dogSpawn.gameObject, BlocksScene.GameLayer(BlocksScene.Block("Dog", root, LevelBlockGroup.Dog, 1)), 0f);

		var santa = BlocksScene.GameLayer(Christmas(BlocksScene.Block("Santa House", root, LevelBlockGroup.SantaHouse, 2)));
		Put(_santaHouse, santa, -2f);
		Put(RulerContent.reindeerSpawn.gameObject, santa, 2f);
		Put(_snowman, BlocksScene.GameLayer(Christmas(BlocksScene.Block("Snowman", root, LevelBlockGroup.Snowman, 1))), 0f);
		Put(_christmasTree.gameObject, BlocksScene.GameLayer(Christmas(BlocksScene.Block("Christmas Tree", root, LevelBlockGroup.ChristmasTree, 1))), 0f);
	}

	/// <summary>
	/// The Christmas blocks keep together, on the right of the town and not far from it.
	/// </summary>
	static LevelBlock Christmas(LevelBlock block)
	{
		block.side = LevelBlockSide.Right;
		block.maxDistance = 0.4f;
		return block;
	}

	static void Put(GameObject prefab, GameObject layer, float x)
	{
		var go = UnityEngine.Object.Instantiate(prefab);
		go.name = prefab.name;
		BlocksScene.Place(go, layer, x);
	}

	static GameObject Persist(GameObject go, string path)
	{
		go.AddComponent<Persistent>().path = path;
		SceneKit.LinkPlaceholders(go);
		EngineHost.RegisterResource(path, go);
		return go;
	}

	/// <summary>
	/// A payable prefab: a blank sprite and its trigger box on the Payable layer, standing on the
	/// ground.
	/// </summary>
	static GameObject Payable(string name, float width, float height, params Type[] components)
	{
		var go = SceneKit.Prefab(name, typeof(SpriteFX), typeof(BoxCollider2D));
		go.layer = LayerMask.NameToLayer(Layers.Payable);
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(width, height);
		Box(go, width, height, true);
		foreach (var type in components) {
			go.AddComponent(type);
		}
		return go;
	}

	static BoxCollider2D Box(GameObject go, float width, float height, bool trigger)
	{
		var box = go.GetComponent<BoxCollider2D>() ?? go.AddComponent<BoxCollider2D>();
		box.isTrigger = trigger;
		box.size = new Vector2(width, height);
		box.offset = new Vector2(0f, height / 2f);
		return box;
	}

	/// <summary>
	/// The solid collider a walking body stands on the ground with; Droppable wants it as the
	/// first child.
	/// </summary>
	static GameObject Feet(GameObject go, float width)
	{
		var feet = SceneKit.Make("Physical Collider", go, typeof(BoxCollider2D));
		feet.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		Box(feet, width, 0.25f, false);
		return feet;
	}

	static GameObject Decoration(string name, float width, float height)
	{
		var go = SceneKit.Prefab(name, typeof(SpriteRenderer));
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(width, height);
		return Persist(go, "Prefabs/Objects/" + name);
	}

	static PoolSpawner Spawner(GameObject parent)
	{
		var spawner = SceneKit.Make("Spawner", parent, typeof(PoolSpawner)).GetComponent<PoolSpawner>();
		spawner.prefab = _effect;
		return spawner;
	}

	static SpriteFX Icon(string name, GameObject parent, float x, float y)
	{
		var go = SceneKit.Make(name, parent, typeof(SpriteFX));
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(0.5f, 0.5f);
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go.GetComponent<SpriteFX>();
	}

	static Statue NewStatue(Statue.Deity deity)
	{
		var go = Payable("Statue " + deity, 2f, 3f, typeof(Animator));
		var statue = go.AddComponent<Statue>();
		statue.deity = deity;
		statue.chargeDurationInDays = 1f;
		statue.overgrownSprite = SceneKit.Blank(2f, 3f);
		statue.cleanSprite = SceneKit.Blank(2f, 3f);
		statue.charges = new SpriteFX[3];
		for (int i = 0; i < 3; i++) {
			statue.charges[i] = Icon("Charge " + i, go, -0.5f + 0.5f * i, 3.25f);
		}
		statue.fireLeft = Brazier("Fire Left", go, -1f);
		statue.fireRight = Brazier("Fire Right", go, 1f);
		Persist(go, "Prefabs/Statues/Statue " + deity);
		return statue;
	}

	/// <summary>
	/// A statue's fire, unlit until the statue is charged.
	/// </summary>
	static GameObject Brazier(string name, GameObject statue, float x)
	{
		var go = SceneKit.Make(name, statue);
		SceneKit.Make("Light", go, typeof(Light));
		SceneKit.Make("Glow", go, typeof(SpriteRenderer));
		var fire = go.AddComponent<Fire>();
		fire.sizeToStrengthCurve = GameAssets.fire.sizeToStrengthCurve;
		fire.flamePrefabs = GameAssets.fire.flamePrefabs;
		go.transform.localPosition = new Vector3(x, 1f, 0f);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// A hermit's cabin and the hermit it lets out, tagged for the building he makes.
	/// </summary>
	static Cabin NewCabin(string kind, string tag)
	{
		var go = Payable("Hermit " + kind, 1f, 2f, typeof(Animator), typeof(Rigidbody2D), typeof(Mover), typeof(FixedTransform));
		go.tag = tag;
		Feet(go, 0.5f);
		go.AddComponent<Droppable>();
		var hermit = go.AddComponent<Hermit>();
		Persist(go, "Prefabs/Characters/Hermit " + kind);

		var cabin = Payable("Hermit Cabin " + kind, 3f, 3f).AddComponent<Cabin>();
		cabin.hermitPrefab = hermit;
		Persist(cabin.gameObject, "Prefabs/Buildings/Hermit Cabin " + kind);
		return cabin;
	}

	/// <summary>
	/// The merchant's spawner, the merchant and the mule that carries his cargo.
	/// </summary>
	static MerchantSpawner NewMerchantSpawner()
	{
		var mule = SceneKit.Prefab("Mule", typeof(SpriteFX), typeof(Animator), typeof(Rigidbody2D), typeof(Mover), typeof(Damageable));
		Feet(mule, 1f);
		mule.AddComponent<Mule>();
		SceneKit.LinkPlaceholders(mule);

		var go = Payable("Merchant", 1f, 2f, typeof(Animator), typeof(Rigidbody2D), typeof(Mover));
		go.tag = Tags.Merchant;
		Feet(go, 0.5f);
		var merchant = go.AddComponent<Merchant>();
		merchant.numCoins = 10;
		merchant.walkSpeed = 1f;
		merchant.playerSpotRange = 3f;
		merchant.maxFreeSpotSearchDistance = 8f;
		merchant.dropRange = new FloatRange(-2f, 2f);
		merchant.mulePrefab = mule.GetComponent<Mule>();
		Persist(go, "Prefabs/Characters/Merchant");

		var spawner = SceneKit.Prefab("Merchant Spawner", typeof(MerchantSpawner)).GetComponent<MerchantSpawner>();
		spawner.merchantPrefab = merchant;
		Persist(spawner.gameObject, "Prefabs/Objects/Merchant Spawner");
		return spawner;
	}

	/// <summary>
	/// A chest of coins on the Default layer, so that the ruler standing in it triggers it.
	/// </summary>
	static Chest NewChest()
	{
		var go = SceneKit.Prefab("Chest", typeof(SpriteFX), typeof(Animator));
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(1f, 1f);
		Box(go, 1f, 1f, true);
		var chest = go.AddComponent<Chest>();
		chest.coins = 10;
		chest.spillRange = new FloatRange(-1.5f, 1.5f);
		Persist(go, "Prefabs/Objects/Chest");
		return chest;
	}

	static Dog NewDog()
	{
		var go = SceneKit.Prefab("Dog", typeof(SpriteFX), typeof(Animator), typeof(Rigidbody2D), typeof(Mover));
		Box(go, 1f, 1f, true);
		Feet(go, 0.5f);
		go.AddComponent<Droppable>();
		var dog = go.AddComponent<Dog>();
		dog.moveSpeed = 3f;
		Persist(go, "Prefabs/Characters/Dog");
		return dog;
	}

	/// <summary>
	/// The cage the dog waits in, on the Default layer so that a dropped coin meets it, and the
	/// tree that falls when the dog is freed.
	/// </summary>
	static DogSpawn NewDogSpawn()
	{
		var go = SceneKit.Prefab("Dog Cage");
		Box(go, 1.5f, 1.5f, true);
		var tree = SceneKit.Make("Tree", go, typeof(Rigidbody2D));
		tree.GetComponent<Rigidbody2D>().isKinematic = true;
		tree.transform.localPosition = new Vector3(1f, 0f, 0f);
		Feet(tree, 0.5f);
		var spawn = go.AddComponent<DogSpawn>();
		spawn.dogPrefab = dog;
		spawn.trappedDog = Icon("Trapped Dog", go, 0f, 0f);
		spawn.colorOptions = new[] { new Color(0.8f, 0.8f, 0.8f), new Color(0.5f, 0.35f, 0.2f), new Color(0.2f, 0.2f, 0.2f) };
		spawn.dustSpawner = Spawner(go);
		spawn.yelpSoundInterval = 5f;
		spawn.tree = tree.GetComponent<Rigidbody2D>();
		Persist(go, "Prefabs/Objects/Dog Cage");
		return spawn;
	}

	/// <summary>
	/// The workshop the castle's fourth level puts up (the town's Workshop placeholder holds it): a workshop payable on each side, each
	/// building one catapult. A catapult is worked by two workers, fires boulders from its
	/// spoon (its animation raising the firing events) and leaves a wreck.
	/// </summary>
	static GameObject NewWorkshop()
	{
		var boulder = SceneKit.Prefab("Boulder", typeof(SpriteFX), typeof(CircleCollider2D), typeof(Rigidbody2D));
		boulder.layer = LayerMask.NameToLayer(Layers.Projectiles);
		boulder.GetComponent<CircleCollider2D>().radius = 0.25f;
		var b = boulder.AddComponent<Boulder>();
		b.hitDamage = 1;
		b.maxHitCitizens = 1;
		b.dustSpawner = Spawner(boulder);
		b.fragmentsSpawner = Spawner(boulder);
		SceneKit.LinkPlaceholders(boulder);

		var wreck = SceneKit.Prefab("Catapult Wreck", typeof(SpriteRenderer));
		var wreckWheel = SceneKit.Make("Rear Wheel", wreck, typeof(SpriteRenderer), typeof(Rigidbody2D));
		wreckWheel.GetComponent<Rigidbody2D>().gravityScale = 0f;
		wreck.AddComponent<CatapultWreck>().rearWheel = wreckWheel.GetComponent<Rigidbody2D>();
		SceneKit.LinkPlaceholders(wreck);

		var go = SceneKit.Prefab("Catapult", typeof(SpriteRenderer), typeof(Animator), typeof(Rigidbody2D), typeof(FixedTransform));
		go.tag = Tags.Catapult;
		go.layer = LayerMask.NameToLayer(Layers.Citizens);
		Box(go, 2f, 2f, true);
		Feet(go, 2f);
		go.AddComponent<Damageable>().initialHitPoints = 3;
		var controller = new RuntimeAnimatorController();
		controller.events.Add(new AnimatorEventEntry { trigger = "Fire", delay = 0.3f, method = "ArmImpactFromAnimation" });
		controller.events.Add(new AnimatorEventEntry { trigger = "Fire", delay = 0.4f, method = "ReleaseProjectileFromAnimation" });
		controller.events.Add(new AnimatorEventEntry { trigger = "Fire", delay = 1f, method = "FiringDoneFromAnimation" });
		go.GetComponent<Animator>().runtimeAnimatorController = controller;
		var flippable = SceneKit.Make("Flippable", go);
		var catapult = go.AddComponent<Catapult>();
		catapult.crankRate = 0.25f;
		catapult.flippable = flippable.transform;
		catapult.frontWheel = Wheel("Front Wheel", flippable, 0.75f);
		catapult.rearWheel = Wheel("Rear Wheel", flippable, -0.75f);
		catapult.arm = SceneKit.Make("Arm", flippable, typeof(SpriteRenderer)).transform;
		catapult.arm.localPosition = new Vector3(0f, 1f, 0f);
		catapult.spoon = SceneKit.Make("Spoon", catapult.arm.gameObject).transform;
		catapult.spoon.localPosition = new Vector3(-1f, 0.5f, 0f);
		catapult.rope = SceneKit.Make("Rope", flippable, typeof(SpriteRenderer)).transform;
		catapult.rope.localPosition = new Vector3(0.5f, 0.5f, 0f);
		catapult.boulderPrefab = boulder;
		catapult.wreckPrefab = wreck;
		Persist(go, "Prefabs/Objects/Catapult");

		var root = SceneKit.Prefab("Workshop", typeof(SpriteRenderer));
		root.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(4f, 3f);
		foreach (Side side in new[] { Side.Left, Side.Right }) {
			var payable = Payable(side + " Workshop", 1.5f, 2f);
			payable.tag = side == Side.Left ? Tags.LeftWorkshop : Tags.RightWorkshop;
			payable.transform.SetParent(root.transform, false);
			payable.transform.localPosition = new Vector3((int)side * 1.25f, 0f, 0f);
			var w = payable.AddComponent<PayableWorkshop>();
			w.side = side;
			w.catapultPrefab = catapult;
		}
		return Persist(root, "Prefabs/Buildings/Workshop");
	}

	static Rigidbody2D Wheel(string name, GameObject parent, float x)
	{
		var wheel = SceneKit.Make(name, parent, typeof(SpriteRenderer), typeof(Rigidbody2D));
		wheel.GetComponent<Rigidbody2D>().gravityScale = 0f;
		wheel.transform.localPosition = new Vector3(x, 0.25f, 0f);
		return wheel.GetComponent<Rigidbody2D>();
	}

	/// <summary>
	/// A teleporter and the exit it sends out; the exit leaves a rift where the ruler lands.
	/// </summary>
	static PayableTeleporter NewTeleporter()
	{
		var go = Payable("Teleporter", 2f, 2f);
		var teleporter = go.AddComponent<PayableTeleporter>();
		teleporter.surface = Icon("Surface", go, 0f, 1f);
		teleporter.ring = Icon("Ring", go, 0f, 1f).GetComponent<SpriteRenderer>();
		teleporter.sparksSpawner = Spawner(go);
		Persist(go, "Prefabs/Objects/Teleporter");

		var exit = SceneKit.Prefab("Teleporter Exit", typeof(Rigidbody2D));
		exit.GetComponent<Rigidbody2D>().gravityScale = 0f;
		var e = exit.AddComponent<TeleporterExit>();
		e.rings = new SpriteRenderer[3];
		for (int i = 0; i < 3; i++) {
			e.rings[i] = Icon("Ring " + i, exit, 0f, 1f).GetComponent<SpriteRenderer>();
		}
		e.maskGroup = SceneKit.Make("Mask Group", exit).transform;
		e.holeSprite = SceneKit.Make("Hole", e.maskGroup.gameObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		e.flash = Icon("Flash", exit, 0f, 1f);
		e.timeout = 10f;
		e.timeoutFlashAlpha = AnimationCurve.Linear(-10f, 0f, 0f, 1f);
		e.sparksSpawner = Spawner(exit);
		SceneKit.LinkPlaceholders(exit);
		teleporter.teleporterExitPrefab = e;
		return teleporter;
	}

	/// <summary>
	/// The rift a crumbled portal or a teleport leaves: paying it makes a teleporter.
	/// </summary>
	static GameObject NewRift(PayableTeleporter teleporter)
	{
		var go = Payable("Teleporter Rift", 2f, 2f, typeof(TeleporterRift));
		go.AddComponent<PayableUpgrade>().nextPrefab = teleporter.gameObject;
		Persist(go, "Prefabs/Objects/Teleporter Rift");
		teleporter.teleporterExitPrefab.teleporterRiftPrefab = go.GetComponent<TeleporterRift>();
		return go;
	}

	/// <summary>
	/// A present the sleigh drops: a coin with its own colours.
	/// </summary>
	static Coin NewPresent()
	{
		var go = SceneKit.Prefab("Christmas Present", typeof(SpriteFX), typeof(Animator), typeof(CircleCollider2D), typeof(Rigidbody2D));
		go.tag = Tags.Coin;
		go.layer = LayerMask.NameToLayer(Layers.Coins);
		go.GetComponent<CircleCollider2D>().isTrigger = true;
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(0.5f, 0.5f);
		var feet = SceneKit.Make("Physical Collider", go, typeof(CircleCollider2D));
		feet.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		feet.GetComponent<CircleCollider2D>().radius = 0.2f;
		var coin = go.AddComponent<Coin>();
		coin.moveSpeed = 4f;
		coin.moveCurve = AnimationCurve.Linear(0, 0, 1, 1);
		go.AddComponent<ChristmasPresent>();
		Persist(go, "Prefabs/Objects/Christmas Present");
		return coin;
	}

	/// <summary>
	/// The tree whose balls appear one payment at a time, and the sleigh the last ball calls: it
	/// falls, lands on the ground and opens its crate.
	/// </summary>
	static ChristmasTree NewChristmasTree()
	{
		var sleigh = SceneKit.Prefab("Christmas Sleigh", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(Mover));
		sleigh.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		Box(sleigh, 3f, 1f, false);
		var crate = Icon("Crate", sleigh, 0f, 0.5f).gameObject;
		for (int i = 0; i < 2; i++) {
			var piece = SceneKit.Make("Crate Piece", crate, typeof(SpriteRenderer), typeof(Rigidbody2D));
			piece.GetComponent<Rigidbody2D>().isKinematic = true;
		}
		SceneKit.Make("Particles", sleigh, typeof(ParticlePlayground.PlaygroundParticlesC));
		var s = sleigh.AddComponent<ChristmasSleigh>();
		s.emptySprite = SceneKit.Blank(3f, 1f);
		s.bowLooseSprite = SceneKit.Blank(0.5f, 0.5f);
		Persist(sleigh, "Prefabs/Objects/Christmas Sleigh");

		var go = Payable("Christmas Tree", 3f, 4f);
		Icon("Snow", go, 0f, 2f);
		for (int i = 0; i < 5; i++) {
			Icon("Ball " + i, go, -1f + 0.5f * i, 1f + 0.5f * (i % 3));
		}
		var tree = go.AddComponent<ChristmasTree>();
		tree.sleighPrefab = s;
		Persist(go, "Prefabs/Objects/Christmas Tree");
		return tree;
	}

	/// <summary>
	/// The Xbox easter egg: a logo that glows, crumbles and lets a controller float for a minute.
	/// </summary>
	static PayableXbox NewXbox()
	{
		var go = Payable("Xbox", 2f, 2f, typeof(DebrisGroup));
		var piece = SceneKit.Make("Debris", go, typeof(SpriteFX), typeof(PolygonCollider2D), typeof(Rigidbody2D), typeof(Debris));
		piece.layer = LayerMask.NameToLayer(Layers.Debris1);
		piece.GetComponent<Rigidbody2D>().isKinematic = true;
		var xbox = go.AddComponent<PayableXbox>();
		xbox.logo = Icon("Logo", go, 0f, 1f);
		xbox.controller = Icon("Controller", go, 0f, 1f).gameObject;
		xbox.controller.SetActive(false);
		xbox.glowCurve = AnimationCurve.Linear(0, 0, 1, 1);
		Persist(go, "Prefabs/Objects/Xbox");
		return xbox;
	}
}
