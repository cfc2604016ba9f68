using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level blocks that Level lays side by side, under a root tagged LevelBlocks. Each block holds
/// a child per content layer, and its tiles give its width.
/// </summary>
public static class BlocksScene
{
	const float TileWidth = 4f;

	static readonly Dictionary<LevelBlockGroup, IntRange> Counts = new Dictionary<LevelBlockGroup, IntRange> {
		{ LevelBlockGroup.StartingArea, new IntRange(1, 1) },
		{ LevelBlockGroup.Steeds, new IntRange(1, 1) },
		{ LevelBlockGroup.Beach, new IntRange(1, 1) },
		{ LevelBlockGroup.Boat, new IntRange(1, 1) },
		{ LevelBlockGroup.Portal, new IntRange(2, 2) },
		{ LevelBlockGroup.Cliff, new IntRange(1, 1) },
		{ LevelBlockGroup.EndLeft, new IntRange(1, 1) },
		{ LevelBlockGroup.EndRight, new IntRange(1, 1) },
		{ LevelBlockGroup.BeggarCamp, new IntRange(1, 1) },
		{ LevelBlockGroup.Forest, new IntRange(2, 2) },
		{ LevelBlockGroup.Clearing, new IntRange(2, 2) },
		{ LevelBlockGroup.Statues, new IntRange(1, 1) },
		{ LevelBlockGroup.Hermits, new IntRange(1, 1) },
		{ LevelBlockGroup.Chest, new IntRange(1, 1) },
		{ LevelBlockGroup.Merchant, new IntRange(1, 1) },
		{ LevelBlockGroup.Dog, new IntRange(1, 1) },
		{ LevelBlockGroup.SantaHouse, new IntRange(1, 1) },
		{ LevelBlockGroup.Snowman, new IntRange(1, 1) },
		{ LevelBlockGroup.ChristmasTree, new IntRange(1, 1) },
	};

	public static void Build()
	{
		var root = SceneKit.Make("Level Blocks", (Transform)null);
		root.tag = "LevelBlocks";

		var start = Block("Starting Area", root, LevelBlockGroup.StartingArea, 10);
		start.absoluteCenter = true;
		start.maxDistance = 0f;
		var game = GameLayer(start);
		var player = Object.Instantiate(GameAssets.player).gameObject;
		player.name = "Player";
		Place(player, game, -2f);
		TownContent.BuildStart(game);
		MenuContent.BuildStart(game);
		TownContent.BuildBlocks(root);
		DayContent.AddAmbientRegion(game, AmbientManager.Region.Castle, 40f);
		EnemyContent.BuildBlocks(root);
		SpecialsContent.BuildBlocks(root);
		LandsContent.BuildBlocks(root);
		RulerContent.BuildBlocks(root);
	}

	/// <summary>
	/// How many blocks of a group a land asks for: the starting area once, any other group at
	/// most once.
	/// </summary>
	public static IntRange Count(LevelBlockGroup group)
	{
		IntRange count;
		return Counts.TryGetValue(group, out count) ? count : new IntRange(0, 1);
	}

	/// <summary>
	/// The block's game layer, where its objects go.
	/// </summary>
	public static GameObject GameLayer(LevelBlock block)
	{
		return block.transform.Find(ContentLayers.GameLayer.ToString()).gameObject;
	}

	/// <summary>
	/// A block of the group, centred on x = 0, with its content layers and a row of ground tiles.
	/// </summary>
	public static LevelBlock Block(string name, GameObject root, LevelBlockGroup group, int tiles)
	{
		var go = SceneKit.Make(name, root);
		foreach (ContentLayers layer in System.Enum.GetValues(typeof(ContentLayers))) {
			SceneKit.Make(layer.ToString(), go);
		}
		var game = go.transform.Find(ContentLayers.GameLayer.ToString()).gameObject;
		for (int i = 0; i < tiles; i++) {
			var tile = SceneKit.Make("Tile", game, typeof(SpriteRenderer), typeof(RandomizeSprite), typeof(Tile));
			tile.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(TileWidth, 1f);
			tile.transform.localPosition = new Vector3((i - tiles / 2f) * TileWidth, -1f, 0f);
		}
		var block = go.AddComponent<LevelBlock>();
		block.groupOne = group;
		return block;
	}

	public static GameObject Place(GameObject go, GameObject layer, float x)
	{
		go.transform.SetParent(layer.transform, false);
		go.transform.localPosition = new Vector3(x, 0f, 0f);
		return go;
	}
}
