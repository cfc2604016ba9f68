/// <summary>
/// Groups string constants whose values each equal their own field names, one per tag-like name
/// used across the game: characters, tools, shop items, buildings, cameras, menu and interface
/// pieces, level layers and triggers. Code can refer to a constant instead of repeating a literal,
/// so a misspelt constant name fails to compile. The compiler checks only the name, though, not
/// whether the value matches anything defined elsewhere. The class holds no state and no behaviour.
/// </summary>
public class Tags {
  public const string Player = "Player";
  public const string PlayerTorch = "PlayerTorch";
  public const string Beggar = "Beggar";
  public const string Peasant = "Peasant";
  public const string Farmer = "Farmer";
  public const string Archer = "Archer";
  public const string Worker = "Worker";
  public const string Knight = "Knight";
  public const string Merchant = "Merchant";
  public const string Banker = "Banker";
  public const string Arrow = "Arrow";
  public const string Troll = "Troll";
  public const string Ogre = "Ogre";
  public const string EnemySpawn = "EnemySpawn";
  public const string Bow = "Bow";
  public const string Scythe = "Scythe";
  public const string Hammer = "Hammer";
  public const string Shield = "Shield";
  public const string Coin = "Coin";
  public const string Crown = "Crown";
  public const string HermitBallista = "HermitBallista";
  public const string HermitBaker = "HermitBaker";
  public const string HermitKnight = "HermitKnight";
  public const string ShopBow = "ShopBow";
  public const string ShopScythe = "ShopScythe";
  public const string ShopHammer = "ShopHammer";
  public const string Workshop = "Workshop";
  public const string Wall = "Wall";
  public const string WallFoundation = "WallFoundation";
  public const string WallWreck = "WallWreck";
  public const string ScaffoldingWall = "ScaffoldingWall";
  public const string Tower = "Tower";
  public const string ScaffoldingTower = "ScaffoldingTower";
  public const string FarmlandBack = "FarmlandBack";
  public const string Farmhouse = "Farmhouse";
  public const string Campfire = "Campfire";
  public const string LeftWorkshop = "LeftWorkshop";
  public const string RightWorkshop = "RightWorkshop";
  public const string Catapult = "Catapult";
  public const string ScreenQuad = "ScreenQuad";
  public const string Timeline = "Timeline";
  public const string BlenderStates = "BlenderStates";
  public const string GameLayer = "GameLayer";
  public const string MainCamera = "MainCamera";
  public const string InterfaceCamera = "InterfaceCamera";
  public const string Curtain = "Curtain";
  public const string CameraTargetIntro = "CameraTargetIntro";
  public const string Title = "Title";
  public const string ChildAudioSource = "ChildAudioSource";
  public const string Menu = "Menu";
  public const string Map = "Map";
  public const string EventSystem = "EventSystem";
  public const string CoinBag = "CoinBag";
  public const string SaveIcon = "SaveIcon";
  public const string OverlayText = "OverlayText";
  public const string AmbientEmitters = "AmbientEmitters";
  public const string Credits = "Credits";
  public const string RevisionNumber = "RevisionNumber";
  public const string VersionText = "VersionText";
  public const string Exit = "Exit";
  public const string Noise = "Noise";
  public const string Watermark = "Watermark";
  public const string SkipIntroText = "SkipIntroText";
  public const string PhysicalCollider = "PhysicalCollider";
  public const string Level = "Level";
  public const string PayableHighlight = "PayableHighlight";
  public const string Forest = "Forest";
  public const string Ground = "Ground";
  public const string Wildlife = "Wildlife";
  public const string Sun = "Sun";
  public const string Moon = "Moon";
  public const string TriggerGameStart = "TriggerGameStart";
  public const string TriggerRearingIntro = "TriggerRearingIntro";
  public const string LevelBlocks = "LevelBlocks";
  public const string ObjectPools = "ObjectPools";
}
