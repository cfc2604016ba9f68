using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The enemies' side of the land: the waves (their enemy counts by day), the enemy prefabs that
/// EnemyManager spawns by type, the portal they come out of, and the portal block at each end of
/// the level. Placeholder animators raise the boss's bash and throw and the squid's grab as
/// animation events.
/// </summary>
public static class EnemyContent
{
	public static Wave regularWave;
	public static Wave bossWave;
	public static Wave recoveryWave;
	public static Wave retaliationWave;
	public static Wave debugWave;
	public static Wave defenseWave;

	public static Troll trollWeak;
	public static Troll trollMedium;
	public static Boss ogre;
	public static Squid squid;
	public static Boss boss;
	public static Portal portal;
	public static Portal cliffPortal;

	public static void Register()
	{
		regularWave = Wave("Regular Wave", Rising(2, 12), Rising(0, 3), Rising(0, 3), null, false);
		bossWave = Wave("Boss Wave", Count(4), null, null, Count(1), true);
		recoveryWave = Wave("Recovery Wave", Count(1), null, null, null, false);
		retaliationWave = Wave("Retaliation Wave", Rising(3, 10), null, null, null, false);
		defenseWave = Wave("Defense Wave", Count(2), null, null, null, false);
		debugWave = Wave("Debug Wave", Count(2), Count(1), Count(1), Count(1), false);

		trollWeak = Troll("Troll Weak", 1);
		trollMedium = Troll("Troll Medium", 2);
		squid = Squid();
		boss = Boss("Boss", 20);
		ogre = Boss("Ogre", 10);
		portal = Portal("Portal", global::Portal.Type.Regular);
		cliffPortal = Portal("Cliff Portal", global::Portal.Type.Cliff);
	}

	/// <summary>
	/// Enemies meet what they charge, grab and steal: the ruler, the citizens, coins and tools.
	/// </summary>
	public static void SetLayerCollisions()
	{
		int enemies = LayerMask.NameToLayer(Layers.Enemies);
		foreach (var other in new[] { Layers.Player, Layers.Citizens, Layers.Coins, Layers.Tools }) {
			Physics2D.IgnoreLayerCollision(enemies, LayerMask.NameToLayer(other), false);
		}
	}

	/// <summary>
	/// The enemy prefab of each EnemyType, in the enum's order; tough trolls are medium trolls
	/// made tough, killer bosses are bosses with more hit points.
	/// </summary>
	public static void SetUp(EnemyManager manager)
	{
		manager.prefabs = new List<Enemy> {
			trollWeak.GetComponent<Enemy>(), trollMedium.GetComponent<Enemy>(), trollMedium.GetComponent<Enemy>(),
			ogre.GetComponent<Enemy>(), squid.GetComponent<Enemy>(), boss.GetComponent<Enemy>(), boss.GetComponent<Enemy>()
		};
		manager.retaliationWave = retaliationWave;
		manager.debugWave = debugWave;
	}

	public static void SetUp(Director director)
	{
		director.regularWave = regularWave;
		director.bossWave = bossWave;
		director.recoveryWave = recoveryWave;
	}

	/// <summary>
	/// Toward each end of the level a regular portal (one block, placed once on each side), and
	/// beyond it, next to the level's ends, a cliff portal that rebuilds itself.
	/// </summary>
	public static void BuildBlocks(GameObject root)
	{
		var block = PortalBlock("Portal", root, LevelBlockGroup.Portal, portal, 0.8f, 0.9f);
		block.side = LevelBlockSide.Distribute;
		Cliff(root, LevelBlockSide.Left, LevelBlockGroup.CliffLeft, LevelBlockGroup.EndLeft);
		Cliff(root, LevelBlockSide.Right, LevelBlockGroup.CliffRight, LevelBlockGroup.EndRight);
	}

	/// <summary>
	/// A cliff portal at the end of the level that has no beach: one level end takes the beach
	/// and the other the cliff (Beach, Cliff, EndLeft and EndRight count 1..1).
	/// </summary>
	static void Cliff(GameObject root, LevelBlockSide side, LevelBlockGroup group, LevelBlockGroup end)
	{
		var block = PortalBlock("Cliff " + side, root, group, cliffPortal, 0.95f, 0.99f);
		block.side = side;
		block.groupTwo = LevelBlockGroup.Cliff;
		block.groupThree = end;
	}

	static LevelBlock PortalBlock(string name, GameObject root, LevelBlockGroup group, Portal prefab, float minDistance, float maxDistance)
	{
		var block = BlocksScene.Block(name, root, group, 3);
		block.minDistance = minDistance;
		block.maxDistance = maxDistance;
		var game = BlocksScene.GameLayer(block);
		BlocksScene.Place(Object.Instantiate(prefab).gameObject, game, 0f).name = prefab.name;
		DayContent.AddAmbientRegion(game, AmbientManager.Region.Forest, 12f);
		return block;
	}

	static AnimationCurve Count(float count)
	{
		return AnimationCurve.Linear(0f, count, 1f, count);
	}

	/// <summary>
	/// From the first count on day 0 to the last on day 20.
	/// </summary>
	static AnimationCurve Rising(float first, float last)
	{
		return AnimationCurve.Linear(0f, first, 20f, last);
	}

	static Wave Wave(string name, AnimationCurve trolls, AnimationCurve toughTrolls, AnimationCurve squids, AnimationCurve bosses, bool isBossWave)
	{
		var wave = SceneKit.Asset<Wave>(name);
		wave.numTrolls = trolls;
		wave.numToughTrolls = toughTrolls;
		wave.numSquids = squids;
		wave.numBosses = bosses;
		wave.bossWave = isBossWave;
		return wave;
	}

	/// <summary>
	/// A body on the Enemies layer that walks on the ground and is stopped by walls: the trigger
	/// that scanners, arrows and loot meet, and a physical collider as a child.
	/// </summary>
	static GameObject Body(string name, Vector2 size, int hitPoints, System.Type physicalCollider)
	{
		var go = SceneKit.Prefab(name, typeof(SpriteFX), typeof(Animator), typeof(BoxCollider2D), typeof(Mover), typeof(Damageable));
		go.layer = LayerMask.NameToLayer(Layers.Enemies);
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(size.x, size.y);
		var box = go.GetComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = size;
		box.offset = new Vector2(0f, size.y / 2f);
		go.GetComponent<Mover>().maxAccelerationPerFrame = 0.5f;
		go.GetComponent<Damageable>().initialHitPoints = hitPoints;
		var physical = SceneKit.Make("PhysicalCollider", go, physicalCollider);
		physical.tag = "PhysicalCollider";
		physical.layer = LayerMask.NameToLayer(Layers.CollideWithObstacles);
		go.AddComponent<Enemy>();
		return go;
	}

	static T Finish<T>(GameObject go, string path) where T : Component
	{
		go.AddComponent<Persistent>().path = path;
		SceneKit.LinkPlaceholders(go);
		EngineHost.RegisterResource(path, go);
		return go.GetComponent<T>();
	}

	static GameObject Goo(GameObject parent)
	{
		var goo = SceneKit.Make("Goo", parent, typeof(PoolSpawner));
		goo.GetComponent<PoolSpawner>().prefab = SceneKit.Prefab("Goo", typeof(SpriteRenderer), typeof(Animator));
		return goo;
	}

	static RuntimeAnimatorController Animations(string name, params AnimatorEventEntry[] events)
	{
		var controller = new RuntimeAnimatorController();
		controller.name = name;
		controller.events.AddRange(events);
		return controller;
	}

	static Troll Troll(string name, int hitPoints)
	{
		var go = Body(name, new Vector2(0.75f, 1f), hitPoints, typeof(BoxCollider2D));
		var physical = go.transform.Find("PhysicalCollider").GetComponent<BoxCollider2D>();
		physical.size = new Vector2(0.5f, 0.5f);
		physical.offset = new Vector2(0f, 0.25f);
		go.tag = Tags.Troll;
		var troll = go.AddComponent<Troll>();
		troll.walkSpeed = 1f;
		troll.runSpeed = 2.5f;
		troll.hitDamage = 1;
		troll.wallBounceForce = new Vector2(-3f, 2f);
		troll.knightBounceForce = new Vector2(-3f, 2f);
		troll.attackCooldown = 1.5f;
		troll.head = SceneKit.Make("Head", go).transform;
		troll.head.localPosition = new Vector3(0f, 1f, 0f);
		troll.maskPrefab = SceneKit.Prefab("Troll Mask", typeof(SpriteRenderer), typeof(Rigidbody2D)).GetComponent<SpriteRenderer>();
		troll.maskSprites = new[] { SceneKit.Blank(1f, 1f) };
		troll.bigMaskSprites = new[] { SceneKit.Blank(1f, 1f) };
		troll.pumpkinMask = SceneKit.Blank(1f, 1f);
		troll.gooSpawner = Goo(go).GetComponent<PoolSpawner>();
		return Finish<Troll>(go, "Prefabs/Enemies/" + name);
	}

	static Squid Squid()
	{
		var go = Body("Squid", new Vector2(1f, 1f), 2, typeof(CircleCollider2D));
		go.transform.Find("PhysicalCollider").GetComponent<CircleCollider2D>().radius = 0.3f;
		go.GetComponent<Rigidbody2D>().gravityScale = 0.25f;
		go.GetComponent<Animator>().runtimeAnimatorController = Animations("Squid", new AnimatorEventEntry { trigger = "Attack", delay = 0.3f, method = "OnAnimGrabComplete" });
		var squid = go.AddComponent<Squid>();
		squid.hitBox = new Rect(-0.5f, -0.5f, 1f, 1f);
		squid.hands = SceneKit.Make("Hands", go).transform;
		squid.carryPositions = new Transform[2];
		for (int i = 0; i < squid.carryPositions.Length; i++) {
			squid.carryPositions[i] = SceneKit.Make("Carry " + (i + 1), go, typeof(SpriteRenderer)).transform;
			squid.carryPositions[i].localPosition = new Vector3(i == 0 ? -0.25f : 0.25f, -0.5f, 0f);
		}
		squid.gooSpawner = Goo(go).GetComponent<PoolSpawner>();
		return Finish<Squid>(go, "Prefabs/Enemies/Squid");
	}

	/// <summary>
	/// A boss: it bashes what stands in its hit box in front of it and throws boulders it walks
	/// over; it pukes weak trolls.
	/// </summary>
	static Boss Boss(string name, int hitPoints)
	{
		var go = Body(name, new Vector2(2f, 3f), hitPoints, typeof(BoxCollider2D));
		var physical = go.transform.Find("PhysicalCollider").GetComponent<BoxCollider2D>();
		physical.size = new Vector2(1.5f, 1f);
		physical.offset = new Vector2(0f, 0.5f);
		go.tag = Tags.Ogre;
		go.GetComponent<Damageable>().surface = DamageSurface.Huge;
		go.GetComponent<Animator>().runtimeAnimatorController = Animations(name,
			new AnimatorEventEntry { trigger = "Bash", delay = 0.5f, method = "OnAnimBashImpact" },
			new AnimatorEventEntry { trigger = "Throw", delay = 1f, method = "OnAnimBoulderRelease" });
		var boss = go.AddComponent<Boss>();
		boss.trollPrefab = trollWeak;
		boss.hitDamage = 2;
		boss.hitBox = new Rect(0f, 0f, 2f, 2f);
		boss.hand = SceneKit.Make("Hand", go).transform;
		boss.hand.localPosition = new Vector3(1f, 1.5f, 0f);
		return Finish<Boss>(go, "Prefabs/Enemies/" + name);
	}

	/// <summary>
	/// A portal: it opens before a wave, lets its enemies out, sends a defense wave at threats
	/// that come near, and crumbles when its hit points run out, a regular one into a rift, a
	/// cliff one to rebuild itself over two days.
	/// </summary>
	static Portal Portal(string name, Portal.Type type)
	{
		var go = SceneKit.Prefab(name, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(Damageable));
		go.layer = LayerMask.NameToLayer(Layers.Enemies);
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(3f, 4f);
		var box = go.GetComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(3f, 4f);
		box.offset = new Vector2(0f, 2f);
		go.GetComponent<Damageable>().initialHitPoints = 20;
		go.GetComponent<Damageable>().surface = DamageSurface.Structure;
		var portal = go.AddComponent<Portal>();
		portal.type = type;
		portal.rebuildDays = 2f;
		portal.chunkRebuildTime = 1f;
		portal.defenseWave = defenseWave;
		portal.defenseSpawnCooldown = 10f;
		portal.defenseTriggerRange = 6f;
		portal.debris = new DebrisGroup[0];
		portal.teleporterRiftPrefab = SpecialsContent.teleporterRift;
		portal.loopSound = SceneKit.Prefab("Portal Loop", typeof(AudioSource)).AddComponent<AudioEmitter>();
		portal.loopSound.clips = new[] { SceneKit.Silence("Portal Loop", 10f) };
		portal.loopSound.GetComponent<AudioSource>().loop = true;
		return Finish<Portal>(go, "Prefabs/Objects/" + name);
	}
}
