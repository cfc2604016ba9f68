using System;
using UnityEngine;

/// <summary>
/// Registers the project's scenes, assets, layer names and layer collisions with the engine, as
/// the original project's settings and asset folders held them.
/// </summary>
public static class GameScenes
{
	public const string Loader = "loader";
	public const string Main = "main";
	public const string Blocks = "blocks";

	static readonly string[] LayerNames = {
		Layers.Player, Layers.Wildlife, Layers.Citizens, Layers.Beggars, Layers.Projectiles,
		Layers.CollideWithGround, Layers.CollideWithObstacles, Layers.CollideWithPlayerObstacles,
		Layers.Obstacles, Layers.Coins, Layers.Tools, Layers.Payable, Layers.Enemies, Layers.Debris1,
		Layers.Debris2, Layers.NotGrassable, Layers.Flammable, Layers.NotBuildable, Layers.NotFarmable,
		Layers.Forest
	};

	/// <summary>
	/// Everything the engine needs before the loader scene is opened.
	/// </summary>
	public static void Register()
	{
		for (int i = 0; i < LayerNames.Length; i++) {
			EngineHost.SetLayerName(8 + i, LayerNames[i]);
		}
		SetLayerCollisions();
		// SpriteFX runs before the default order, so a parent's Awake can use its children's.
		EngineHost.SetExecutionOrder(typeof(SpriteFX), -100);

		GameAssets.Register();

		EngineHost.RegisterScene(Loader, LoaderScene.Build);
		EngineHost.RegisterScene(Main, MainScene.Build);
		EngineHost.RegisterScene(Blocks, BlocksScene.Build);
	}

	/// <summary>
	/// Bodies rest on the ground (the Default layer); walls stop enemies and what collides with
	/// obstacles; debris only meets the ground. Every other pair passes through.
	/// </summary>
	static void SetLayerCollisions()
	{
		for (int a = 0; a < 32; a++) {
			for (int b = a; b < 32; b++) {
				Physics2D.IgnoreLayerCollision(a, b, a != 0 && b != 0);
			}
		}
		int obstacles = LayerMask.NameToLayer(Layers.Obstacles);
		Physics2D.IgnoreLayerCollision(obstacles, LayerMask.NameToLayer(Layers.Enemies), false);
		Physics2D.IgnoreLayerCollision(obstacles, LayerMask.NameToLayer(Layers.CollideWithObstacles), false);
		Physics2D.IgnoreLayerCollision(obstacles, LayerMask.NameToLayer(Layers.CollideWithPlayerObstacles), false);
		// Wallets take coins, peasants take tools, arrows hit game and enemies.
		int coins = LayerMask.NameToLayer(Layers.Coins);
		int citizens = LayerMask.NameToLayer(Layers.Citizens);
		int arrows = LayerMask.NameToLayer(Layers.Projectiles);
		Physics2D.IgnoreLayerCollision(coins, LayerMask.NameToLayer(Layers.Beggars), false);
		Physics2D.IgnoreLayerCollision(coins, citizens, false);
		Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer(Layers.Tools), citizens, false);
		Physics2D.IgnoreLayerCollision(arrows, LayerMask.NameToLayer(Layers.Wildlife), false);
		Physics2D.IgnoreLayerCollision(arrows, LayerMask.NameToLayer(Layers.Enemies), false);
		EnemyContent.SetLayerCollisions();
		RulerContent.SetLayerCollisions();
	}
}
