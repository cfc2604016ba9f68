/*
 * Places randomly chosen, distinct steeds at its position the first time it starts, and saves that
 * it did so, so a loaded game does not spawn them again. On start it also plays an optional
 * ambient loop and sets its animator and recolored sprite to either a random ruler and banner
 * color or those stored from the previous player. When the player first rides one of its steeds,
 * it plays an animation trigger and a sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class SteedSpawn : MonoBehaviour, IPersistent
{
    // ANIM TRIGGERS

    static readonly int APOnSteedRide = Animator.StringToHash("OnSteedRide");
    static readonly int APSetKing = Animator.StringToHash("SetKing");
    static readonly int APSetQueen = Animator.StringToHash("SetQueen");

    bool _hasSpawned = false;

    public int amount;
    public Steed[] steeds;
	public AudioEmitter ambientLoop;
	public SpriteFX recolored;
	public AudioEmitter soundOnPlayerRides;

	AudioEmitter _ambientLoopEmitter;

	void Start()
    {
        if (!_hasSpawned)
        {
            SpawnSteeds();
        }

		if (ambientLoop != null)
		{
			_ambientLoopEmitter = ambientLoop.Play(transform.position);
		}

		Animator animator = GetComponent<Animator>();
		if (animator != null || recolored != null)
		{
			// The random model and color are defaults, and stored values replace them when the
			// stored flag is 1.
			Player.Model model = UnityEngine.Random.value < 0.5f ? Player.Model.King : Player.Model.Queen;
			Color color = ColorFunctions.RandomBannerColor();

			if (PrefsStore.GetInt("PreviousPlayerStored") == 1)
			{
				model = (Player.Model)PrefsStore.GetInt("PreviousPlayerModel", (int)model);
				color = ColorFunctions.HexToColor(PrefsStore.GetString("PreviousPlayerColor", "FF0000"));
			}

			if (animator != null)
			{
        		animator.SetTrigger(model == Player.Model.Queen ? APSetQueen : APSetKing);
			}

			if (recolored != null)
			{
				recolored.recolorA = color;
			}
		}
    }

	public void StopSound()
	{
		if (_ambientLoopEmitter != null)
		{
			_ambientLoopEmitter.FadeOut(0.8f);
			_ambientLoopEmitter = null;
		}
	}

	void OnDestroy()
	{
		// No fade starts while the game is quitting; StopSound clears the emitter so it is not
		// faded twice.
		if (_ambientLoopEmitter != null && Managers.game.state != Game.State.Quitting)
		{
			_ambientLoopEmitter.FadeOut(0.8f);
		}
	}

    void SpawnSteeds()
    {
        List<Steed> availableVariants = new List<Steed>(steeds);

        for (int i = 0; i < amount; ++i)
        {
            // Each pick removes every copy of the chosen prefab, so amount must not exceed the
            // number of distinct prefabs: steeds A, B, A with an amount of 2 give A, then B.
            int indexInAvailable = UnityEngine.Random.Range(0, availableVariants.Count);
            Steed steedPrefab = availableVariants[indexInAvailable];
            SpawnSteed(steedPrefab);
            availableVariants.RemoveAll(a => a == steedPrefab);
        }

        _hasSpawned = true;
    }

    void SpawnSteed(Steed steedPrefab)
    {
        Steed steed = Instantiate<Steed>(steedPrefab);
        steed.transform.SetParent(transform.parent);
        steed.transform.position = this.transform.position;
        // Free mode makes the spawn position the steed's home.
        steed.SetMode(Steed.Mode.Free);
        steed.OnPlayerRides += HandleOnPlayerRides;
    }

    void HandleOnPlayerRides(Steed steed)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            GetComponent<Animator>().SetTrigger(APOnSteedRide);
        }

		if (soundOnPlayerRides != null)
		{
			soundOnPlayerRides.Play(transform.position);
		}

        // Unsubscribing means each steed triggers this reaction only on its first ride.
        steed.OnPlayerRides -= HandleOnPlayerRides;
    }

    #region Data

    object IPersistent.RetrieveData()
    {
        return new SteedSpawnData { hasSpawned = _hasSpawned };
    }

    void IPersistent.ApplyData(object data)
    {
        SteedSpawnData steedData = data as SteedSpawnData;
        _hasSpawned = steedData.hasSpawned;
    }

    #endregion
}

[System.Serializable]
internal class SteedSpawnData
{
    public bool hasSpawned;
}
