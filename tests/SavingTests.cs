/*
 * Checks the persistence pieces one at a time: PrefsStore against a preferences file in a
 * throwaway folder, CoatOfArms.ParseBlazon, JobAssigner.Compute, and PersistentManager reading a
 * slot back before a load. The prefs tests call FreshFiles first, so the store reads and writes
 * only the new folder. The remaining tests boot the game through GameBoot, because parsing and
 * saving rely on its managers.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// What the game keeps between sessions and the small rules behind it: the preferences file, the
/// saved game read back before loading, the blazon a player types for the banner, and the solver
/// that hands out jobs.
/// </summary>
public class SavingTests
{
    /// <summary>A fresh engine whose files go to a new, empty folder; returns the folder.</summary>
    static string FreshFiles()
    {
        // A new GUID-named folder under the system temp path keeps each test's files apart. The
        // environment variable points persistent data there before the engine reset.
        string dir = Path.Combine(Path.GetTempPath(), "kingdom-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
        EngineHost.Reset(0);
        return dir;
    }

    [Fact]
    public void PrefsSetAfterLoadingAreWrittenToTheFileAndReadBackAfterAReload()
    {
        string dir = FreshFiles();
        // Reload reads the folder's preferences, here none, so the sets below start from an empty
        // store.
        PrefsStore.Reload();

        PrefsStore.SetInt("Volume", 7);
        PrefsStore.SetFloat("Zoom", 1.5f);
        PrefsStore.SetString("Name", "Ada");
        PrefsStore.SetBool("FullScreen", true);
        // Setting values writes the file without any explicit save call.
        Assert.True(File.Exists(Path.Combine(dir, "preferences")));
        PrefsStore.Reload();

        Assert.Equal(7, PrefsStore.GetInt("Volume"));
        Assert.Equal(1.5f, PrefsStore.GetFloat("Zoom"));
        Assert.Equal("Ada", PrefsStore.GetString("Name"));
        Assert.True(PrefsStore.GetBool("FullScreen"));
        // A key that was never set returns the supplied default.
        Assert.Equal(-1, PrefsStore.GetInt("Missing", -1));
    }

    [Fact]
    public void ACorruptPrefsFileLoadsAsEmptyAndTheNextSetOverwritesIt()
    {
        string dir = FreshFiles();
        // The JSON is cut off mid-object, so it cannot be parsed.
        File.WriteAllText(Path.Combine(dir, "preferences"), "{\"pairs\":[{\"k\":\"Volume\",\"v\":\"7\"");
        bool called = false;

        PrefsStore.Reload();
        // The loaded callback still runs, and at once, even though the file was unreadable. Its
        // partial contents are not kept.
        PrefsStore.CallWhenPrefsLoaded(() => called = true);

        Assert.True(called);
        Assert.Equal(-1, PrefsStore.GetInt("Volume", -1));
        // The next set replaces the bad file with a valid one, so after another Reload the new key
        // is there and the lost one is still missing.
        PrefsStore.SetInt("Zoom", 2);
        PrefsStore.Reload();
        Assert.Equal(2, PrefsStore.GetInt("Zoom"));
        Assert.Equal(-1, PrefsStore.GetInt("Volume", -1));
    }

    [Fact]
    public void JobAssignerFindsTheCheapestAssignmentAndExtraAgentsGetADummyJob()
    {
        var assigner = new JobAssigner();
        // Rows are agents and columns are jobs. Compute returns each agent's job index, and an
        // index equal to the job count marks the dummy job, as agent 2 gets here.
        int[,] threeAgentsTwoJobs = { { 1, 2 }, { 1, 9 }, { 5, 5 } };
        // Here jobs outnumber agents: agent 0 takes job 0 and agent 1 job 1, for a cost of 1 + 2,
        // and job 2 is left over.
        int[,] twoAgentsThreeJobs = { { 1, 5, 9 }, { 6, 2, 9 } };

        // Taking each agent's cheapest job in turn would cost 1 + 9; the optimum is 2 + 1.
        Assert.Equal(new[] { 1, 0, 2 }, assigner.Compute(3, 2, (agent, job) => threeAgentsTwoJobs[agent, job]));
        // The same solver again, on its reused (larger) matrices.
        Assert.Equal(new[] { 0, 1 }, assigner.Compute(2, 3, (agent, job) => twoAgentsThreeJobs[agent, job]));
    }

    [Fact]
    public void ABlazonNamesTheColoursPatternAndEmblemAndAnUnknownOneParsesToNothing()
    {
        GameBoot.Start();
        // ParseBlazon needs the holder from a boot, so the test waits up to 40 s for it.
        Assert.True(GameBoot.RunUntil(() => Managers.holder != null, 40f));

        // Tinctures match regardless of case. The first names the primary colour, the one after
        // the partition line the secondary, and the one after the charge the emblem colour. Per
        // pale gives pattern 0 and the tower emblem 2.
        CoatOfArms arms = CoatOfArms.ParseBlazon("Or per pale Azure, a tower vert");

        Assert.Equal(ColorFunctions.HexToColor("FFE400"), (Color)arms.primaryColor);
        Assert.Equal(ColorFunctions.HexToColor("0000FF"), (Color)arms.secondaryColor);
        Assert.Equal(ColorFunctions.HexToColor("009300"), (Color)arms.emblemColor);
        Assert.Equal(0, arms.patternIndex);
        Assert.Equal(2, arms.emblemIndex);
        Assert.False(arms.randomlyGenerated);
        // One unknown word, here the colour mauve, makes the whole blazon parse to null.
        Assert.Null(CoatOfArms.ParseBlazon("per pale gules and mauve a lion or"));
    }

    [Fact]
    public void ASavedGameIsReadiedFromItsSlotAndAMissingSlotReadiesNothing()
    {
        GameBoot.Start();
        Assert.True(GameBoot.RunUntil(() => Managers.game != null
            && (Managers.game.state == Game.State.Intro || Managers.game.state == Game.State.Playing), 40f));
        Player player = Managers.kingdom.player;
        Managers.saves.Save("Slot");

        // The check finishes within the call: checkingForSave is already false and readySave holds
        // the slot's data.
        PersistentManager.CheckAndReadySave("Slot");

        PersistentData save = PersistentManager.readySave;
        Assert.False(PersistentManager.checkingForSave);
        Assert.Equal(PersistentManager.Version, save.version);
        Assert.Equal(player.model, save.playerPreview.model);
        Assert.Equal(player.skinColor, (Color)save.playerPreview.skinColor);
        Assert.Equal((Color)Managers.kingdom.coatOfArms.primaryColor, (Color)save.playerPreview.primaryColor);
        // Exactly one saved object carries component data named Player, and it records the
        // player's name and local x.
        ObjectData saved = save.objects.Single(o => o.componentData2.Any(c => c.name == "Player"));
        Assert.Equal(player.name, saved.name);
        Assert.Equal(player.transform.localPosition.x, ((Vector3)saved.localPosition).x);

        // A slot that was never saved leaves readySave null.
        PersistentManager.CheckAndReadySave("Empty");
        Assert.Null(PersistentManager.readySave);
    }

    [Fact]
    public void TheRulerSavedOnTheSailingBoatsDeckIsLoadedThereOnTheSteed()
    {
        var dir = GameBoot.Play();
        var boat = Object.Instantiate(Resources.Load<Boat>("Prefabs/Objects/Boat"), Managers.world.gameLayer);
        // Saving while the boat sails away and booting again over the same folder must rebuild the
        // ruler's place on its deck.
        boat.SailAway();
        Managers.saves.Save();

        GameBoot.Start(0, dir);
        Assert.True(GameBoot.RunUntil(() => GameBoot.InPlay(), 40f));
        var player = Managers.kingdom.player;
        // Both hierarchy links come back after the load: the player under the boat's body, and the
        // steed under the player.
        Assert.True(player.transform.IsChildOf(Object.FindObjectOfType<Boat>().body));
        Assert.True(player.steed.transform.parent == player.transform);
    }
}
