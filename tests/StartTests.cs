/*
 * Boots a new game and checks the generated start: the intro state, a player, a campfire and the
 * level's starting coins near it, with no exception logged.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewGameGeneratesTheLevelAndStartsPlayWithTheStartingCoins()
    {
        GameBoot.Start();

        // The first land's starting area holds a TriggerGameStart, so a new game begins with its intro.
        Assert.True(GameBoot.RunUntil(() => Managers.game != null && Managers.game.state == Game.State.Intro));

        Assert.NotNull(Object.FindObjectOfType<Player>());
        var campfire = GameObject.FindGameObjectWithTag("Campfire");
        Assert.NotNull(campfire);
        var coins = Object.FindObjectsOfType<Coin>();
        Assert.Equal(Managers.game.currentLevelConfig.startingCoins, coins.Length);
        // Every starting coin lies between 12 and 4 units left of the campfire.
        Assert.All(coins, c => Assert.InRange(c.transform.position.x, campfire.transform.position.x - 12f, campfire.transform.position.x - 4f));
        Assert.Empty(EngineHost.Exceptions);
    }
}
