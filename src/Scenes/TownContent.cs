using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The town and its people: the campfire and the castle levels it grows into, the shops and their
/// tools, walls, towers and their foundations, shield shops and border banners, the characters from
/// beggar to knight, trees, grass, farms and wildlife, and the starting area, beggar camp and forest
/// content that holds them. Every placeable prefab is registered at its Persistent path.
/// </summary>
public static class TownContent
{
	public static GameObject campfire;
	public static Castle[] castles;
	public static PayableShop bowShop;
	public static PayableShop hammerShop;
	public static PayableShop scytheShop;
	public static PayableShield shieldShop;
	public static PayableBorder borderBanner;
	public static Banker banker;
	public static DroppableTool bow;
	public static DroppableTool hammer;
	public static DroppableTool scythe;
	public static DroppableShield shield;
	public static Character beggar;
	public static Character peasant;
	public static Character archer;
	public static Character worker;
	public static Character farmer;
	public static Character knight;
	public static Arrow arrow;
	public static Wall[] walls;
	public static GameObject[] wallWrecks;
	public static GameObject wallFoundation;
	public static Tower[] towers;
	public static GameObject towerSite;
	public static GameObject tree;
	public static Grass grass;
	public static List<Sprite> grassSprites;
	public static Farmhouse farmhouse;
	public static Farmland farmland;
	public static Deer deer;
	public static BeggarCamp beggarCamp;
	public static GameObject sparkles;

	static DebrisGroup _debris;
	static Dictionary<string, GameObject> _placeholders;

	public static void Register()
	{
		sparkles = SceneKit.Prefab("Sparkles", typeof(ParticleSystem));
		_debris = SceneKit.Prefab("Debris", typeof(DebrisGroup)).GetComponent<DebrisGroup>();

		bow = Tool<DroppableTool>("Bow");
		hammer = Tool<DroppableTool>("Hammer");
		scythe = Tool<DroppableTool>("Scythe");
		shield = Tool<DroppableShield>("Shield");
		arrow = Arrow();

		beggar = Character("Beggar", Layers.Beggars, null, typeof(Beggar));
		beggar.GetComponent<Wallet>().onlyGrabPlayerCoins = true;
		peasant = Character("Peasant", Layers.Citizens, null, typeof(Peasant));
		peasant.GetComponent<Peasant>().globalScanInterval = 5f;
		worker = Character("Worker", Layers.Citizens, hammer, typeof(FixedTransform), typeof(Worker));
		archer = Character("Archer", Layers.Citizens, bow, typeof(FixedTransform), typeof(Archer));
		SetUpArcher(archer.GetComponent<Archer>());
		farmer = Character("Farmer", Layers.Citizens, scythe, typeof(Farmer));
		knight = Character("Knight", Layers.Citizens, shield, typeof(Knight));
		deer = Deer();

		bowShop = Shop("Bow Shop", Tags.ShopBow, bow);
		hammerShop = Shop("Hammer Shop", Tags.ShopHammer, hammer);
		scytheShop = Shop("Scythe Shop", Tags.ShopScythe, scythe);
		shieldShop = ShieldShop();
		borderBanner = BorderBanner();
		banker = Placed("Banker", null, typeof(Banker)).GetComponent<Banker>();

		Walls();
		Towers();
		Castles();
		Trees();
		Grass();
		Farms();

		var camp = Placed("Beggar Camp", null, typeof(SpriteRenderer));
		beggarCamp = camp.AddComponent<BeggarCamp>();

		_placeholders = new Dictionary<string, GameObject>();
		foreach (var shop in new[] { bowShop.gameObject, hammerShop.gameObject, scytheShop.gameObject, SpecialsContent.workshop }) {
			string tag = shop == SpecialsContent.workshop ? Tags.Workshop : shop.tag;
			var go = Placed(shop.name + " Placeholder", tag, typeof(SpriteRenderer));
			var placeholder = go.AddComponent<PrefabPlaceholder>();
			placeholder.prefab = shop;
			placeholder.doNotSwap = true;
			_placeholders[tag] = go;
		}
	}

	/// <summary>
	/// The holder's links to the town's prefabs, the kingdom's border banner, and a pool for each
	/// character and tool, so that a placed one goes back to its pool when it changes rank.
	/// </summary>
	public static void LinkManagers(GameObject managers)
	{
		var holder = managers.GetComponent<Holder>();
		holder.beggarPrefab = beggar;
		holder.peasantPrefab = peasant;
		holder.archerPrefab = archer;
		holder.workerPrefab = worker;
		holder.farmerPrefab = farmer;
		holder.knightPrefab = knight;
		holder.wallPrefabs = walls;
		holder.towerPrefabs = towers;
		holder.farmlandPrefab = farmland;
		holder.grassPrefab = grass;
		holder.grassSprites = grassSprites;
		managers.GetComponent<Kingdom>().borderPrefab = borderBanner;

		foreach (Component prefab in new Component[] { beggar, peasant, archer, worker, farmer, knight, bow, hammer, scythe, shield }) {
			SceneKit.Make("Pool " + prefab.name, managers).AddComponent<Pool>().prefab = prefab.gameObject;
		}
	}

	/// <summary>
	/// The starting area: the campfire, the shop spots its castle levels fill, two beggars, a
	/// farmhouse, wall foundations and tower sites on both sides, and a patch of grass.
	/// </summary>
	public static void BuildStart(GameObject game)
	{
		Place(campfire, game, 0f);
		Place(_placeholders[Tags.ShopHammer], game, -4f);
		Place(_placeholders[Tags.ShopBow], game, 4f);
		Place(_placeholders[Tags.Workshop], game, -6.5f);
		Place(_placeholders[Tags.ShopScythe], game, 6.5f);
		foreach (int side in new[] { -1, 1 }) {
			Place(wallFoundation, game, side * 9f);
			Place(towerSite, game, side * 11f);
			Place(wallFoundation, game, side * 17f);
		}
		Place(beggar.gameObject, game, -7.5f);
		Place(beggar.gameObject, game, -8.5f);
		Place(farmhouse.gameObject, game, -13.5f);
		Place(grass.gameObject, game, 14f);
	}

	/// <summary>
	/// A beggar camp with its two beggars near the start, a clearing where deer live and a forest of
	/// trees with a patch of grass at each end, the last two once on each side.
	/// </summary>
	public static void BuildBlocks(GameObject root)
	{
		var camp = BlocksScene.Block("Beggar Camp", root, LevelBlockGroup.BeggarCamp, 3);
		camp.side = LevelBlockSide.Right;
		camp.maxDistance = 0.05f;
		var game = BlocksScene.GameLayer(camp);
		Place(beggarCamp.gameObject, game, 0f);
		Place(beggar.gameObject, game, -1f);
		Place(beggar.gameObject, game, 1f);

		var forest = BlocksScene.Block("Forest", root, LevelBlockGroup.Forest, 6);
		forest.side = LevelBlockSide.Distribute;
		forest.minDistance = 0.3f;
		forest.maxDistance = 0.6f;
		game = BlocksScene.GameLayer(forest);
		for (int i = 0; i < 10; i++) {
			Place(tree, game, -9f + 2f * i);
		}
		Place(grass.gameObject, game, -11f);
		Place(grass.gameObject, game, 11f);

		var clearing = BlocksScene.Block("Clearing", root, LevelBlockGroup.Clearing, 6);
		clearing.side = LevelBlockSide.Distribute;
		clearing.minDistance = 0.1f;
		clearing.maxDistance = 0.2f;
		var wildlife = SceneKit.Make("Wildlife", BlocksScene.GameLayer(clearing), typeof(GAPS));
		wildlife.GetComponent<GAPS>().region = new Rect(-12f, 0f, 24f, 2f);
		wildlife.AddComponent<PopulationController>().prefab = deer.gameObject;
	}

	static GameObject Place(GameObject prefab, GameObject layer, float x)
	{
		var go = UnityEngine.Object.Instantiate(prefab);
		go.name = prefab.name;
		go.transform.SetParent(layer.transform, false);
		go.transform.localPosition = new Vector3(x, 0f, 0f);
		return go;
	}

	/// <summary>
	/// A prefab that can stand in a level and be saved: registered at Prefabs/Town/name.
	/// </summary>
	static GameObject Placed(string name, string tag, params Type[] components)
	{
		var go = SceneKit.Prefab(name, components);
		if (tag != null) {
			go.tag = tag;
		}
		var sprite = go.GetComponent<SpriteRenderer>();
		if (sprite != null && sprite.sprite == null) {
			sprite.sprite = SceneKit.Blank(1f, 2f);
		}
		Persist(go, "Prefabs/Town/" + name);
		return go;
	}

	static void Persist(GameObject go, string path)
	{
		var persistent = go.AddComponent<Persistent>();
		persistent.path = path;
		persistent.persistInactive = true;
		EngineHost.RegisterResource(path, go);
	}

	/// <summary>
	/// Something the ruler pays into: a glowing sprite over a trigger box on the Payable layer.
	/// </summary>
	static GameObject Payable(string name, string tag, float width, params Type[] components)
	{
		var go = Placed(name, tag, typeof(SpriteFX), typeof(BoxCollider2D));
		go.layer = LayerMask.NameToLayer(Layers.Payable);
		var box = go.GetComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(width, 2f);
		box.offset = new Vector2(0f, 1f);
		foreach (var type in components) {
			go.AddComponent(type);
		}
		SceneKit.LinkPlaceholders(go);
		return go;
	}

	static T Tool<T>(string tag) where T : DroppableTool
	{
		var go = SceneKit.Prefab(tag, typeof(SpriteFX), typeof(BoxCollider2D), typeof(Rigidbody2D));
		go.tag = tag;
		go.layer = LayerMask.NameToLayer(Layers.Tools);
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(0.5f, 0.5f);
		go.GetComponent<BoxCollider2D>().isTrigger = true;
		go.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
		var body = SceneKit.Make("Physical Collider", go, typeof(BoxCollider2D));
		body.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		body.GetComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.3f);
		var tool = go.AddComponent<T>();
		Persist(go, "Prefabs/Objects/" + tag);
		SceneKit.LinkPlaceholders(go);
		return tool;
	}

	static Arrow Arrow()
	{
		var go = SceneKit.Prefab("Arrow", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(TrailRenderer));
		go.tag = Tags.Arrow;
		go.layer = LayerMask.NameToLayer(Layers.Projectiles);
		go.GetComponent<BoxCollider2D>().isTrigger = true;
		go.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.1f);
		var arrow = go.AddComponent<Arrow>();
		SceneKit.LinkPlaceholders(go);
		return arrow;
	}

	/// <summary>
	/// A subject: mover, wallet, hit points and a body box that stands on the ground and meets
	/// coins and tools, with its role's component and the tool it drops when demoted.
	/// </summary>
	static Character Character(string tag, string layer, DroppableTool tool, params Type[] role)
	{
		var go = SceneKit.Prefab(tag, typeof(SpriteFX), typeof(Animator), typeof(Damageable), typeof(Mover), typeof(BoxCollider2D));
		go.tag = tag;
		go.layer = LayerMask.NameToLayer(layer);
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(0.5f, 1f);
		go.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 1f);
		go.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 0.5f);
		var character = go.AddComponent<Character>();
		character.dropItem = tool;
		character.transformSparklesPrefab = sparkles;
		foreach (var type in role) {
			go.AddComponent(type);
		}
		Persist(go, "Prefabs/Characters/" + tag);
		SceneKit.LinkPlaceholders(go);
		return character;
	}

	static void SetUpArcher(Archer archer)
	{
		archer.maxForce = 10f;
		archer.maxError = 0.05f;
		archer.minAttempts = 1;
		archer.maxAttempts = 3;
		archer.shootPrepTime = 0.5f;
		archer.shootIntervalTime = 0.5f;
		archer.shootCooldownTime = 2f;
		archer.shootCooldownWithKnightTime = 2f;
		archer.walkSpeed = 0.6f;
		archer.runSpeed = 1.4f;
		archer.coinPickupRange = 4f;
		archer.maxPursueDistance = 10f;
		archer.arrowPrefab = arrow;
		archer.hunterAnimator = new RuntimeAnimatorController();
		archer.soldierAnimator = new RuntimeAnimatorController();
		archer.distanceFromWall = new FloatRange(1f, 3f);
		archer.distanceFromKnight = new FloatRange(1f, 2f);
	}

	static Deer Deer()
	{
		var go = SceneKit.Prefab("Deer", typeof(SpriteFX), typeof(Animator), typeof(Damageable), typeof(Mover), typeof(BoxCollider2D));
		go.tag = Tags.Wildlife;
		go.layer = LayerMask.NameToLayer(Layers.Wildlife);
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(1f, 1f);
		go.GetComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
		go.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 0.5f);
		var deer = go.AddComponent<Deer>();
		deer.heartsParticles = sparkles;
		SceneKit.LinkPlaceholders(go);
		return deer;
	}

	static PayableShop Shop(string name, string tag, DroppableTool item)
	{
		var shop = Payable(name, tag, 2f, typeof(PayableShop)).GetComponent<PayableShop>();
		shop.itemPrefab = item;
		shop.maxItems = 2;
		shop.itemPlacement = new Vector2(0.5f, 0.5f);
		return shop;
	}

	static PayableShield ShieldShop()
	{
		var go = Payable("Shield Shop", null, 1.5f);
		var banner = SceneKit.Make("Banner", go, typeof(SpriteFX), typeof(Banner));
		banner.transform.localPosition = new Vector3(0f, 1f, 0f);
		var position = SceneKit.Make("Shield Position", go);
		position.transform.localPosition = new Vector3(0f, 0.5f, -0.01f);
		var shop = go.AddComponent<PayableShield>();
		shop.banner = banner.GetComponent<Banner>();
		shop.shieldPosition = position.transform;
		shop.shieldPrefab = shield;
		shop.bannerSprite = SceneKit.Blank(1f, 2f);
		shop.bannerSpriteTorn = SceneKit.Blank(1f, 2f);
		SceneKit.LinkPlaceholders(go);
		return shop;
	}

	static PayableBorder BorderBanner()
	{
		var go = Payable("Border Banner", null, 2f);
		var border = go.AddComponent<PayableBorder>();
		border.banner = SceneKit.Make("Banner", go, typeof(SpriteRenderer));
		border.knightRange = 20f;
		SceneKit.LinkPlaceholders(go);
		return border;
	}

	/// <summary>
	/// Adds a WorkableBuilding and the scaffolding that stands in for the building until workers
	/// have built it.
	/// </summary>
	static void Building(GameObject go, string scaffoldingTag, int buildPoints)
	{
		var building = go.AddComponent<WorkableBuilding>();
		building.buildPoints = buildPoints;
		var scaffolding = SceneKit.Make("Scaffolding", go, typeof(SpriteRenderer), typeof(Scaffolding));
		if (scaffoldingTag != null) {
			scaffolding.tag = scaffoldingTag;
		}
		SceneKit.LinkPlaceholders(go);
	}

	/// <summary>
	/// Four wall levels (stone from level 3), each built by workers, upgradable to the next, and
	/// leaving a wreck that rebuilds it; the foundation builds the first.
	/// </summary>
	static void Walls()
	{
		walls = new Wall[4];
		wallWrecks = new GameObject[4];
		for (int i = 0; i < walls.Length; i++) {
			int level = i + 1;
			var go = Payable("Wall " + level, Tags.Wall, 1f, typeof(Damageable), typeof(Wall));
			var obstacle = SceneKit.Make("Obstacle", go, typeof(BoxCollider2D));
			obstacle.tag = Tags.Wall;
			obstacle.layer = LayerMask.NameToLayer(Layers.Obstacles);
			obstacle.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 3f);
			obstacle.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 1.5f);
			var damageable = go.GetComponent<Damageable>();
			damageable.initialHitPoints = 10 * level;
			damageable.surface = DamageSurface.Structure;
			damageable.immuneTo = new List<DamageSource> { DamageSource.Arrow };
			walls[i] = go.GetComponent<Wall>();
			walls[i].level = level;
			walls[i].isStone = level >= 3;
			walls[i].debrisPrefab = _debris;
			Building(go, Tags.ScaffoldingWall, 3);

			wallWrecks[i] = Payable("Wall Wreck " + level, Tags.WallWreck, 1f, typeof(PayableUpgrade));
			wallWrecks[i].GetComponent<PayableUpgrade>().nextPrefab = go;
			walls[i].wreckPrefab = wallWrecks[i];
		}
		for (int i = 0; i < walls.Length - 1; i++) {
			var upgrade = walls[i].gameObject.AddComponent<PayableUpgrade>();
			upgrade.nextPrefab = walls[i + 1].gameObject;
			upgrade.requiresStoneTech = walls[i + 1].isStone;
		}
		wallFoundation = Payable("Wall Foundation", Tags.WallFoundation, 1f, typeof(PayableUpgrade));
		wallFoundation.GetComponent<PayableUpgrade>().nextPrefab = walls[0].gameObject;
	}

	/// <summary>
	/// A wooden tower and its stone level, each with a guard slot on top, that workers build on
	/// their scaffolding once paid.
	/// </summary>
	static void Towers()
	{
		towers = new Tower[2];
		for (int i = 0; i < towers.Length; i++) {
			var go = Payable("Tower " + (i + 1), Tags.Tower, 1.5f);
			towers[i] = go.AddComponent<Tower>();
			towers[i].level = i + 1;
			SceneKit.Make("Guard Slot", go, typeof(GuardSlot)).transform.localPosition = new Vector3(0f, 2f, 0f);
			Building(go, Tags.ScaffoldingTower, 4);
		}
		var upgrade = towers[0].gameObject.AddComponent<PayableUpgrade>();
		upgrade.nextPrefab = towers[1].gameObject;
		upgrade.requiresStoneTech = true;
		towerSite = Payable("Tower Site", null, 1.5f, typeof(PayableUpgrade));
		towerSite.GetComponent<PayableUpgrade>().nextPrefab = towers[0].gameObject;
	}

	/// <summary>
	/// The campfire and castle levels 1 to 6, each paid up from the one before and tagged Campfire;
	/// from level 2 workers build each on its scaffolding. Level 6 puts up a shield shop at each of
	/// its two spots.
	/// </summary>
	static void Castles()
	{
		castles = new Castle[6];
		for (int i = castles.Length - 1; i >= 0; i--) {
			var go = Payable("Castle " + (i + 1), Tags.Campfire, 3f, typeof(Animator));
			var castle = go.AddComponent<Castle>();
			castle.level = (Castle.Level)i;
			castle.bankerPrefab = banker;
			castle.shieldShopPrefab = shieldShop;
			castle.shieldShopPlaceholders = new GameObject[0];
			if (castle.level == Castle.Level.Castle6) {
				castle.shieldShopPlaceholders = new[] {
					SceneKit.Make("Shield Shop Spot", go), SceneKit.Make("Shield Shop Spot", go)
				};
				castle.shieldShopPlaceholders[0].transform.localPosition = new Vector3(-2.5f, 0f, 0f);
				castle.shieldShopPlaceholders[1].transform.localPosition = new Vector3(2.5f, 0f, 0f);
			}
			if (i > 0) {
				Building(go, null, 5);
			}
			if (i < castles.Length - 1) {
				go.AddComponent<PayableUpgrade>().nextPrefab = castles[i + 1].gameObject;
			}
			SceneKit.LinkPlaceholders(go);
			castles[i] = castle;
		}
		campfire = Payable("Campfire", Tags.Campfire, 2f, typeof(PayableUpgrade));
		campfire.GetComponent<PayableUpgrade>().nextPrefab = castles[0].gameObject;
	}

	/// <summary>
	/// A tree of the forest: it sets the forest's size, can be paid to be marked, is chopped by a
	/// worker for coins, and falls (an animation that ends in FadeOutTree). Its soil keeps grass out.
	/// </summary>
	static void Trees()
	{
		var fall = new RuntimeAnimatorController();
		foreach (var direction in new[] { "Left", "Right" }) {
			fall.events.Add(new AnimatorEventEntry { trigger = direction, delay = 1f, method = "StopLeaves" });
			fall.events.Add(new AnimatorEventEntry { trigger = direction, delay = 1.5f, method = "FadeOutTree" });
		}
		var go = Payable("Tree", null, 1f, typeof(Animator), typeof(ForestItem));
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(1f, 4f);
		go.GetComponent<Animator>().runtimeAnimatorController = fall;
		go.GetComponent<ForestItem>().controlsForestSize = true;
		go.GetComponent<ForestItem>().sizePadding = 0.75f;
		var tree = go.AddComponent<WorkableTree>();
		tree.coinYield = new IntRange(1, 2);
		tree.coinDropForce = new Vector2(1f, 3f);
		tree.leavesSpawner = SceneKit.Make("Leaves", go).AddComponent<PoolSpawner>();
		tree.leavesSpawner.prefab = sparkles;
		tree.moss = SceneKit.Make("Moss", go, typeof(SpriteFX)).GetComponent<SpriteFX>();
		tree.chopMark = SceneKit.Make("Chop Mark", go, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		go.AddComponent<PayableTree>();
		Soil(go, Layers.NotGrassable, -0.5f, 1f);
		SceneKit.LinkPlaceholders(go);
		TownContent.tree = go;
	}

	/// <summary>
	/// Ground that a layer's checks find: width units from x + left.
	/// </summary>
	static void Soil(GameObject go, string layer, float left, float width)
	{
		var soil = SceneKit.Make("Soil", go, typeof(BoxCollider2D));
		soil.layer = LayerMask.NameToLayer(layer);
		soil.GetComponent<BoxCollider2D>().isTrigger = true;
		soil.GetComponent<BoxCollider2D>().size = new Vector2(width, 1f);
		soil.GetComponent<BoxCollider2D>().offset = new Vector2(left + width / 2f, 0.5f);
	}

	/// <summary>
	/// A grass patch (eight stages of eight variations) that spreads over free ground every ten
	/// seconds. Its soil lies over its sprite, from its x to half a unit right, where the patch to
	/// its left looks for it.
	/// </summary>
	static void Grass()
	{
		grassSprites = new List<Sprite>();
		for (int i = 0; i < (global::Grass.MaxStage + 1) * 8; i++) {
			grassSprites.Add(SceneKit.Blank(0.5f, 0.5f));
		}
		var go = Placed("Grass", null, typeof(SpriteRenderer));
		grass = go.AddComponent<Grass>();
		grass.updateInterval = 10f;
		Soil(go, Layers.NotGrassable, 0f, 0.5f);
		SceneKit.LinkPlaceholders(go);
	}

	/// <summary>
	/// A farmhouse that lays out a plot on each side of itself; a plot keeps other plots off its
	/// ground.
	/// </summary>
	static void Farms()
	{
		var plot = SceneKit.Prefab("Farmland", typeof(SpriteRenderer));
		plot.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(3f, 0.5f);
		farmland = plot.AddComponent<Farmland>();
		Soil(plot, Layers.NotFarmable, -farmland.width / 2f, farmland.width);

		farmhouse = Placed("Farmhouse", Tags.Farmhouse, typeof(SpriteRenderer)).AddComponent<Farmhouse>();
		farmhouse.level = 1;
	}
}
