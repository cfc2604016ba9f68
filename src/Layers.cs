/// <summary>
/// Holds string constants, each equal to its own member name, so callers refer to a
/// compiler-checked identifier instead of repeating a literal.
/// </summary>
public class Layers
{
    public const string UI = "UI";
    public const string Player = "Player";
    public const string Wildlife = "Wildlife";
    public const string Citizens = "Citizens";
    public const string Beggars = "Beggars";
    public const string Projectiles = "Projectiles";

    /// <summary>
    /// The CollideWith names are grouped apart from the others; changing a value here changes it
    /// for every user of that constant.
    /// </summary>
    public const string CollideWithGround = "CollideWithGround";
    public const string CollideWithObstacles = "CollideWithObstacles";
    public const string CollideWithPlayerObstacles = "CollideWithPlayerObstacles";

    public const string Obstacles = "Obstacles";
    public const string Coins = "Coins";
    public const string Tools = "Tools";
    public const string Payable = "Payable";
    public const string Enemies = "Enemies";
    public const string Debris1 = "Debris1";
    public const string Debris2 = "Debris2";
    public const string NotGrassable = "NotGrassable";
    public const string Flammable = "Flammable";
    public const string NotBuildable = "NotBuildable";
    public const string NotFarmable = "NotFarmable";
    public const string Forest = "Forest";
}
