/*
 * Finds each scene manager once and stores it in a static field for global access. Managers that
 * are present get Init called in a fixed order and are recorded in a list, then
 * OnManagersInitialized is raised. Screen and level are looked up but are neither initialised nor
 * listed. OnLevelLoaded forwards to every recorded manager in the same order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Managers : MonoBehaviour {

	public static Stats stats;

	public static World world;

	public static Game game;

	public static Blender blender;

	public static Director director;

	public static EnemyManager enemies;

	public static Holder holder;

	public static Kingdom kingdom;

	public static TutorialManager tutorial;

	public static AudioManager audioManager;

	public static UnlockManager unlocks;

	public static AmbientManager ambient;

	public static PersistentManager saves;

	public static AchievementManager achievements;

	public static ScreenManager screen;

	public static PoolManager pools;

	public static Level level;

	public static TouchControls touchControls;

	public static List<Manager> managers;

	public static IUserProfilePlatform profilePlatform;

	public static event Action OnManagersInitialized;

	void Awake() {
		InitAll();
	}

	public static void InitAll() {
		// The list is rebuilt on each call, so calling InitAll again re-runs every Init and
		// replaces all references.
		managers = new List<Manager>();

		// Order matters: when a manager's Init runs, only the managers assigned above it have been
		// found and initialised.
		Init(holder = FindObjectOfType<Holder>());
		Init(stats = FindObjectOfType<Stats>());
		Init(world = FindObjectOfType<World>());
		Init(pools = FindObjectOfType<PoolManager>());
		Init(achievements = FindObjectOfType<AchievementManager>());
		Init(kingdom = FindObjectOfType<Kingdom>());
		Init(director = FindObjectOfType<Director>());
		Init(tutorial = FindObjectOfType<TutorialManager>());
		Init(game = FindObjectOfType<Game>());
		Init(unlocks = FindObjectOfType<UnlockManager>());
		Init(audioManager = FindObjectOfType<AudioManager>());
		Init(blender = FindObjectOfType<Blender>());
		Init(ambient = FindObjectOfType<AmbientManager>());
		Init(saves = FindObjectOfType<PersistentManager>());
		Init(enemies = FindObjectOfType<EnemyManager>());
		Init(touchControls = FindObjectOfType<TouchControls>());

		screen = FindObjectOfType<ScreenManager>();
		level = FindObjectOfType<Level>();

		if (OnManagersInitialized != null) {
			OnManagersInitialized();
		}
	}

	// Use this for initialization
	void Start() {

	}

	/// <summary>
	/// A manager missing from the scene arrives as null and is skipped, so it is left out of the
	/// list and gets no level-load callbacks.
	/// </summary>
	static void Init(Manager manager) {
		if (manager != null) {
			manager.Init();
			managers.Add(manager);
		}
	}

	public static void OnLevelLoaded() {
		foreach (var manager in managers) {
			manager.OnLevelLoaded();
		}
	}
}
