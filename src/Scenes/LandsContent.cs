using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lands and their ends: the menu's New Game and Credits buttons with the confirm panel, the
/// map (a MapLand per Land, a MapUnlock per Unlockable), the dropped crown, the beach at an end of
/// the level with the wharf inland and the boat it launches, the scenery blocks the unlocks bring,
/// the game-over text and the credits.
/// </summary>
public static class LandsContent
{
	public static Droppable crown;
	public static Boat boat;
	public static Wharf wharf;
	public static Beach beach;
	public static AudioEmitter creditsMusic;

	/// <summary>
	/// The prefabs, registered at their Resources paths; the ruler gets the crown it drops.
	/// </summary>
	public static void Register()
	{
		crown = Crown();
		GameAssets.player.crownPrefab = crown;
		// The ruler loses coins and then the crown, never hit points: enough for every hit.
		GameAssets.player.GetComponent<Damageable>().initialHitPoints = int.MaxValue;
		boat = Boat();
		wharf = Wharf();
		beach = Beach();
		creditsMusic = SceneKit.Prefab("Credits Music", typeof(AudioSource)).AddComponent<AudioEmitter>();
		creditsMusic.clips = new[] { SceneKit.Silence("Credits Music", 20f) };
	}

	/// <summary>
	/// A menu button with a label, at a place the arrow keys can reach.
	/// </summary>
	public static Button MenuButton(string name, GameObject parent, float x, float y, string key = null)
	{
		var go = SceneKit.Make(name, parent, typeof(RectTransform), typeof(Image), typeof(Button));
		go.transform.localPosition = new Vector3(x, y, 0f);
		if (key != null) {
			SceneKit.Make("Label", go, typeof(RectTransform), typeof(Text), typeof(LocalizedText)).GetComponent<LocalizedText>().textID = key;
		}
		return go.GetComponent<Button>();
	}

	/// <summary>
	/// An existing menu button moved to its place, with the image the menu fades.
	/// </summary>
	public static Button MenuButton(Button button, float x, float y)
	{
		if (button.GetComponent<Image>() == null) {
			button.gameObject.AddComponent<Image>();
		}
		button.transform.localPosition = new Vector3(x, y, 0f);
		return button;
	}

	/// <summary>
	/// The map's contents: the five lands in a row, each a button with its boat, pointer and cloud,
	/// and a figurine per unlockable around the centre.
	/// </summary>
	public static void BuildMap(Map map)
	{
		var go = map.gameObject;
		map.cycleOrder = (Land[])Enum.GetValues(typeof(Land));
		var listeners = new UnityEngine.Events.UnityAction[] { map.OnButtonMapLandOne, map.OnButtonMapLandTwo, map.OnButtonMapLandThree, map.OnButtonMapLandFour, map.OnButtonMapLandFive };
		foreach (Land land in map.cycleOrder) {
			var button = MenuButton("Land " + land, go, ((int)land - 2) * 100f, 150f);
			var mapLand = button.gameObject.AddComponent<MapLand>();
			mapLand.land = land;
			mapLand.boat = SceneKit.Make("Boat", button.gameObject, typeof(RectTransform), typeof(Image), typeof(Animator)).GetComponent<Animator>();
			mapLand.pointer = SceneKit.Make("Pointer", button.gameObject, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			SceneKit.Make("Cloud", button.gameObject, typeof(RectTransform), typeof(Image), typeof(MapCloud));
			button.onClick.AddListener(listeners[(int)land]);
		}
		foreach (Unlockable unlockable in Enum.GetValues(typeof(Unlockable))) {
			var figurine = SceneKit.Make("Unlock " + unlockable, go, typeof(RectTransform), typeof(Image), typeof(Animator));
			float angle = (int)unlockable * 0.5f;
			float radius = 20f + 4f * (int)unlockable;
			figurine.transform.localPosition = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
			figurine.AddComponent<MapUnlock>().unlockID = unlockable;
		}
	}

	/// <summary>
	/// The credits and their roll, made before the Managers since Game.Init reads Credits.instance.
	/// </summary>
	public static void BuildCredits()
	{
		var credits = SceneKit.Make("Credits", (Transform)null, typeof(Credits)).GetComponent<Credits>();
		credits.roll = SceneKit.Make("Roll", credits.gameObject, typeof(RectTransform)).transform;
		SceneKit.Make("Thanks", credits.roll, typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = "Thank you for playing";
	}

	/// <summary>
	/// The game-over text's key and the music whose length the credits last.
	/// </summary>
	public static void BuildMainScene()
	{
		UnityEngine.Object.FindObjectOfType<InterfaceOverlay>().gameOverText.GetComponent<LocalizedText>().textID = "gameOver";
		UnityEngine.Object.FindObjectOfType<Game>().creditsMusic = creditsMusic;
	}

	/// <summary>
	/// A beach at either end of the level, the sea beyond it, and a wharf block inland on the same
	/// side. The level takes one beach and one wharf (Beach and Boat count 1..1); each wharf block
	/// also counts in the other side's beach group (at most 1), so a wharf never goes with the
	/// beach of the other side.
	/// </summary>
	public static void BuildBlocks(GameObject root)
	{
		foreach (var side in new[] { LevelBlockSide.Left, LevelBlockSide.Right }) {
			bool left = side == LevelBlockSide.Left;
			var beachBlock = BlocksScene.Block("Beach " + side, root, left ? LevelBlockGroup.BeachLeft : LevelBlockGroup.BeachRight, 4);
			beachBlock.groupTwo = LevelBlockGroup.Beach;
			beachBlock.groupThree = left ? LevelBlockGroup.EndLeft : LevelBlockGroup.EndRight;
			beachBlock.side = side;
			beachBlock.minDistance = 1f;
			var beachObject = Place(beach, beachBlock, 0f);
			beachObject.transform.localScale = new Vector3(left ? 1f : -1f, 1f, 1f);

			var boatBlock = BlocksScene.Block("Boat " + side, root, LevelBlockGroup.Boat, 4);
			boatBlock.groupTwo = left ? LevelBlockGroup.BeachRight : LevelBlockGroup.BeachLeft;
			boatBlock.side = side;
			boatBlock.minDistance = 0.5f;
			boatBlock.maxDistance = 0.8f;
			Place(wharf, boatBlock, 0f);
		}

		// The scenery the unlocks bring: a block each, left out until the unlocks file lists it,
		// and forced into the next lands after its unlock.
		var scenery = new Dictionary<Unlockable, LevelBlockGroup> {
			{ Unlockable.Meadow, LevelBlockGroup.Meadow },
			{ Unlockable.Grave, LevelBlockGroup.Grave },
			{ Unlockable.Cave, LevelBlockGroup.Cave },
			{ Unlockable.Waterfall, LevelBlockGroup.Waterfall },
			{ Unlockable.Sakura, LevelBlockGroup.Sakura },
		};
		foreach (var pair in scenery) {
			var block = BlocksScene.Block(pair.Key.ToString(), root, pair.Value, 2);
			block.needsUnlock = true;
			block.unlockID = pair.Key;
			SceneKit.Make(pair.Key.ToString(), BlocksScene.GameLayer(block), typeof(SpriteRenderer))
				.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(8f, 4f);
		}
	}

	static GameObject Place(Component prefab, LevelBlock block, float x)
	{
		var go = UnityEngine.Object.Instantiate(prefab).gameObject;
		go.name = prefab.name;
		return BlocksScene.Place(go, BlocksScene.GameLayer(block), x);
	}

	/// <summary>
	/// The crown the ruler drops: a droppable tagged Crown, its pick-up trigger on the Default
	/// layer so that whatever touches it notices, and a physical collider that lands on the ground.
	/// </summary>
	static Droppable Crown()
	{
		var go = SceneKit.Prefab("Crown", typeof(SpriteFX), typeof(CircleCollider2D), typeof(Rigidbody2D));
		go.tag = "Crown";
		go.GetComponent<CircleCollider2D>().isTrigger = true;
		go.GetComponent<CircleCollider2D>().radius = 0.25f;
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(0.5f, 0.5f);
		var body = SceneKit.Make("Physical Collider", go, typeof(CircleCollider2D));
		body.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		body.GetComponent<CircleCollider2D>().radius = 0.2f;
		var droppable = go.AddComponent<Droppable>();
		droppable.nobodyCooldown = 2f;
		go.AddComponent<Crown>();
		return Persist(go, "Prefabs/Objects/Crown").GetComponent<Droppable>();
	}

	/// <summary>
	/// A loose boat part: the droppable the wharf stacks, whose first child takes the part's shape.
	/// </summary>
	static Droppable BoatPart()
	{
		var go = SceneKit.Prefab("Boat Part", typeof(CircleCollider2D), typeof(Rigidbody2D));
		go.layer = LayerMask.NameToLayer(Layers.Tools);
		go.GetComponent<CircleCollider2D>().isTrigger = true;
		SceneKit.Make("Physical Collider", go, typeof(PolygonCollider2D));
		SceneKit.Make("Sprite", go, typeof(SpriteFX));
		var droppable = go.AddComponent<Droppable>();
		SceneKit.LinkPlaceholders(go);
		return droppable;
	}

	/// <summary>
	/// The wharf: a payable with three boat parts to stack and build, and the skeleton the boat
	/// is launched from.
	/// </summary>
	static Wharf Wharf()
	{
		var go = Payable("Wharf", 4f);
		SceneKit.Make("Skeleton Base", go, typeof(SpriteRenderer));
		for (int i = 0; i < 3; i++) {
			var part = SceneKit.Make("Part " + i, go, typeof(SpriteRenderer), typeof(PolygonCollider2D));
			part.layer = LayerMask.NameToLayer(Layers.Debris1);
			part.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(1f, 1f);
			var collider = part.GetComponent<PolygonCollider2D>();
			collider.isTrigger = true;
			collider.SetPath(0, new[] { new Vector2(i - 1.5f, 0f), new Vector2(i - 0.5f, 0f), new Vector2(i - 0.5f, 1f), new Vector2(i - 1.5f, 1f) });
			part.AddComponent<BoatPart>();
		}
		var wharf = go.AddComponent<Wharf>();
		go.AddComponent<WorkableWharf>();
		wharf.workPerPart = 1;
		wharf.boatPrefab = boat;
		wharf.boatPartPrefab = BoatPart();
		wharf.skeletonBase = go.transform.Find("Skeleton Base").gameObject;
		return Persist(go, "Prefabs/Objects/Wharf").GetComponent<Wharf>();
	}

	/// <summary>
	/// The beach: a payable that sails the waiting boat away, with the sea from 8 units off on its
	/// left (on the right when flipped), where a crown sinks.
	/// </summary>
	static Beach Beach()
	{
		var go = Payable("Beach", 3f);
		var sea = SceneKit.Make("Sea", go, typeof(BoxCollider2D), typeof(TriggerCrownInWater));
		sea.transform.localPosition = new Vector3(-11f, 0f, 0f);
		sea.GetComponent<BoxCollider2D>().isTrigger = true;
		sea.GetComponent<BoxCollider2D>().size = new Vector2(6f, 20f);
		go.AddComponent<Beach>();
		return Persist(go, "Prefabs/Objects/Beach").GetComponent<Beach>();
	}

	/// <summary>
	/// The boat: its body with the sail and two guard slots on deck that carry their archers along,
	/// and three push positions behind it.
	/// </summary>
	static Boat Boat()
	{
		var go = SceneKit.Prefab("Boat");
		var body = SceneKit.Make("Body", go, typeof(SpriteFX));
		body.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(4f, 1f);
		var sail = SceneKit.Make("Sail", body, typeof(SpriteFX), typeof(Animator));
		for (int i = 0; i < 2; i++) {
			var slot = SceneKit.Make("Guard Slot " + i, body, typeof(GuardSlot));
			slot.transform.localPosition = new Vector3(i - 0.5f, 0.71875f, 0f);
			slot.GetComponent<GuardSlot>().canMove = true;
		}
		var pushPositions = SceneKit.Make("Push Positions", go);
		for (int i = 0; i < 3; i++) {
			SceneKit.Make("Push Position " + i, pushPositions, typeof(BoatPushPosition)).transform.localPosition = new Vector3(-2f - 0.5f * i, 0.71875f, 0f);
		}
		var boat = go.AddComponent<Boat>();
		boat.body = body.transform;
		boat.sail = sail.GetComponent<Animator>();
		boat.pushPositions = pushPositions.transform;
		return Persist(go, "Prefabs/Objects/Boat").GetComponent<Boat>();
	}

	/// <summary>
	/// A payable's root: its trigger on the Payable layer, as wide as given and 4 high, and a
	/// sprite to glow when selected.
	/// </summary>
	static GameObject Payable(string name, float width)
	{
		var go = SceneKit.Prefab(name, typeof(BoxCollider2D));
		go.layer = LayerMask.NameToLayer(Layers.Payable);
		var box = go.GetComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(width, 4f);
		box.offset = new Vector2(0f, 2f);
		SceneKit.Make("Sprite", go, typeof(SpriteFX)).GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(width, 2f);
		return go;
	}

	static GameObject Persist(GameObject go, string path)
	{
		go.AddComponent<Persistent>().path = path;
		SceneKit.LinkPlaceholders(go);
		EngineHost.RegisterResource(path, go);
		return go;
	}
}
