/*
 * Builds the debug canvas in code and hands every element to the DebugTools component as a field.
 * Build makes the canvas, then the texts and sliders, then the panels. Column then lays out each
 * panel's buttons at fixed 20-unit steps and wires each button to a DebugTools handler. Some
 * button arrays are then stored into DebugTools fields by index, so their order is part of the
 * wiring. Buttons made without an action serve as prototypes. Their panels get a
 * VerticalLayoutGroup that takes over their placement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The debug panel of the main scene: DebugTools with its in-game button, its texts and its
/// panels of buttons, each button calling the DebugTools method of its name. A panel's buttons
/// stand in a column going up from its first, so the up arrow walks through them, but for the
/// lists that DebugTools copies from a prototype (spawn, saves, blender), which a layout group
/// stands in a column going down; the panel buttons stand in a column to the left, the toggles
/// (shown whenever the tools are open) in a column to the right.
/// </summary>
public static class DebugContent
{
	const float Row = 20f;

	public static void Build()
	{
		var go = SceneKit.Make("Debug Tools", (Transform)null, typeof(RectTransform), typeof(Canvas));
		var tools = go.AddComponent<DebugTools>();
		// The same prefab objects EnemyContent exposes, so they must already exist when Build
		// runs.
		tools.spawnablePrefabs = new List<GameObject> {
			EnemyContent.trollWeak.gameObject, EnemyContent.trollMedium.gameObject, EnemyContent.squid.gameObject,
			EnemyContent.boss.gameObject, EnemyContent.ogre.gameObject
		};

		var inGame = SceneKit.Make("In Game Button", go, typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(Button));
		inGame.transform.localPosition = new Vector3(-400f, 200f, 0f);
		inGame.GetComponent<Button>().onClick.AddListener(tools.OnInGameButton);
		tools.inGameButton = inGame.GetComponent<CanvasGroup>();

		var main = UI("Main Controls", go);
		tools.mainControls = main;
		// The two FPS texts hang from the root rather than from Main Controls, so they stay
		// outside the mainControls panel.
		tools.FPSText = Text("FPS", go);
		tools.minFPSText = Text("Min FPS", go);
		tools.timeScaleText = Text("Time Scale", main);
		tools.timeText = Text("Time", main);
		tools.statusText = Text("Status", main);
		tools.screenText = Text("Screen", main);
		tools.consoleText = Text("Console", main);
		tools.gyroGravityX = Slider("Gyro Gravity X", main);
		tools.gyroGravityY = Slider("Gyro Gravity Y", main);
		tools.gyroGravityZ = Slider("Gyro Gravity Z", main);
		tools.gyroRotX = Slider("Gyro Rotation X", main);
		tools.gyroRotY = Slider("Gyro Rotation Y", main);
		tools.gyroRotZ = Slider("Gyro Rotation Z", main);

		tools.actionsPanel = UI("Actions", main);
		tools.spawnPanel = UI("Spawn", main);
		tools.savesPanel = UI("Saves", main);
		tools.directorPanel = UI("Director", main);
		tools.blenderPanel = UI("Blender", main);
		tools.cameraPanel = UI("Camera", main);
		tools.statsPanel = UI("Stats", main);
		tools.statNamesText = Text("Stat Names", tools.statsPanel);
		tools.statValuesText = Text("Stat Values", tools.statsPanel);
		tools.directorStatusText = Text("Director Status", tools.directorPanel);

		var tabs = UI("Panels", main);
		tabs.transform.localPosition = new Vector3(-200f, 0f, 0f);
		// Eight tab buttons take rows 0 to 7, that is y = 0 to 140.
		Column(tabs,
			Action("Actions", tools.OnButtonActions), Action("Spawn", tools.OnButtonSpawn),
			Action("Saves", tools.OnButtonSaves), Action("Director", tools.OnButtonDirector),
			Action("Blender", tools.OnButtonBlender), Action("Camera", tools.OnButtonCamera),
			Action("Stats", tools.OnButtonStats), Action("Hide Debugger", tools.OnButtonHideDebugger));
		// Starting at row 8 puts Show FPS at y = 8 × 20 = 160, one row above Hide Debugger in the
		// same column.
		tools.showFPSButton = Column(tabs, 8, Action("[_] Show FPS", tools.OnButtonShowFPS))[0];

		Column(tools.actionsPanel,
			Action("Give Coins", tools.OnButtonGiveCoins), Action("Skip Hour", tools.OnButtonSkipHour),
			Action("Skip Day", tools.OnButtonSkipDay), Action("Spawn Wave", tools.OnButtonSpawnDebugWave),
			Action("Retreat Enemies", tools.OnButtonRetreatEnemies), Action("Timescale", tools.OnButtonTimescale),
			Action("Complete Tutorial", tools.OnButtonCompleteTutorial), Action("All Upgrades", tools.OnButtonGetAllUpgrades),
			Action("Start Autumn", tools.OnButtonStartAutumn), Action("Start Winter", tools.OnButtonStartWinter),
			Action("Reset To Summer", tools.OnButtonResetToSummer), Action("Teleport To Beach", tools.OnButtonTeleportToBeach),
			Action("Randomize Appearance", tools.OnButtonRandomizeAppearance), Action("Pay For Selection", tools.OnButtonPayForSelection),
			Action("Reassign Work", tools.OnButtonReassignWork), Action("Toggle Pause", tools.OnButtonTogglePause),
			Action("Deactivate Player Sprite", tools.OnButtonDeactivatePlayerSprite), Action("Reset All Unlocks", tools.OnButtonResetAllUnlocks),
			Action("Unlock All Unlocks", tools.OnButtonUnlockAllUnlocks), Action("Delete Player Prefs", tools.OnButtonDeletePlayerPrefs),
			Action("Reset Achievements", tools.OnButtonResetAchievements));
		var switches = UI("Toggles", main);
		switches.transform.localPosition = new Vector3(200f, 0f, 0f);
		// These twelve buttons are assigned to DebugTools fields by index below, so adding,
		// removing or reordering an entry here shifts which field each button lands in.
		var toggles = Column(switches,
			Action("[_] Day Night Playing", tools.OnButtonDayNightPause), Action("[_] Show Coin Bag", tools.OnButtonHideShowCoinbag),
			Action("[_] Show Highlights", tools.OnButtonHideShowHighlights), Action("[_] Spawning Enabled", tools.OnButtonSpawningEnabled),
			Action("[_] Taxes Enabled", tools.OnButtonToggleTaxes), Action("[_] Remove Steed", tools.OnButtonRemoveSteedAfterSwitch),
			Action("[_] Title Preserved", tools.OnButtonTitlePreserved), Action("[_] Bright Forest", tools.OnButtonBrightForest),
			Action("[_] Disable Movement", tools.OnButtonDisableMovement), Action("[_] Disable Fog", tools.OnButtonDisableFog),
			Action("[_] Infinite Stamina", tools.OnButtonInfiniteStamina), Action("[_] Disable Day Counter", tools.OnButtonDisableDayCounter));
		tools.dayNightPlayingButton = toggles[0];
		tools.showCoinBagButton = toggles[1];
		tools.showHighlightsButton = toggles[2];
		tools.spawningEnabledButton = toggles[3];
		tools.taxesEnabledButton = toggles[4];
		tools.removeSteedButton = toggles[5];
		tools.titlePreservedButton = toggles[6];
		tools.brightForestButton = toggles[7];
		tools.disableMovementButton = toggles[8];
		tools.disableFogButton = toggles[9];
		tools.infiniteStaminaButton = toggles[10];
		tools.disableDayCounterButton = toggles[11];

		var camera = new List<KeyValuePair<string, UnityAction>> {
			Action("Lock To Player", tools.OnButtonLockToPlayer), Action("Lock Without Lead", tools.OnButtonLockOnPlayerWithoutLead),
			Action("Unlock Camera", tools.OnButtonUnlockCamera), Action("Unlock At Pin", tools.OnButtonUnlockAtPin),
			Action("Lock To Last Spawn", tools.OnButtonLockToLastSpawn), Action("Move Left", () => tools.OnButtonCameraMove(-5f)),
			Action("Move Right", () => tools.OnButtonCameraMove(5f)), Action("Set Pin", tools.OnButtonSetPin),
			Action("Pan To Pin", tools.OnButtonPanToPin), Action("Stop Pan", tools.OnButtonStopPan),
			Action("Pan Slower", () => tools.OnButtonChangePanSpeed(-1f)), Action("Pan Faster", () => tools.OnButtonChangePanSpeed(1f)),
			Action("Teleport Player Here", tools.OnButtonTeleportPlayerHere), Action("Control Last Spawn", tools.OnButtonControlLastSpawn),
			Action("Control Player", tools.OnButtonControlPlayer)
		};
		for (int i = 0; i < 5; i++) {
			// The copy is needed because a C# for loop shares one variable across iterations;
			// capturing i directly would make every saved-position button call slot 5.
			int slot = i;
			// Slots 0 to 4 are labelled 1 to 5, giving 15 fixed camera buttons plus 10 slot
			// buttons.
			camera.Add(Action("Save Position " + (slot + 1), () => tools.OnButtonSaveCamPos(slot)));
			camera.Add(Action("Load Position " + (slot + 1), () => tools.OnButtonLoadCamPos(slot)));
		}
		Column(tools.cameraPanel, camera.ToArray());

		// Each of these panels gets one button with no listener, the prototype the summary refers
		// to.
		Column(tools.spawnPanel, Action("Spawn", null));
		Column(tools.savesPanel, Action("Save", null));
		Column(tools.blenderPanel, Action("Blender State", null));
		foreach (var list in new[] { tools.spawnPanel, tools.savesPanel, tools.blenderPanel }) {
			// A layout group drives its children's positions, so the localPosition Column set on
			// each prototype no longer applies here, and the spacing reuses Row.
			list.AddComponent<VerticalLayoutGroup>().spacing = Row;
		}
	}

	static KeyValuePair<string, UnityAction> Action(string label, UnityAction action)
	{
		return new KeyValuePair<string, UnityAction>(label, action);
	}

	static Button[] Column(GameObject panel, params KeyValuePair<string, UnityAction>[] actions)
	{
		return Column(panel, 0, actions);
	}

	/// <summary>
	/// Buttons with their labels, from the given row up; a button without an action is a
	/// prototype that DebugTools copies.
	/// </summary>
	static Button[] Column(GameObject panel, int firstRow, params KeyValuePair<string, UnityAction>[] actions)
	{
		// One Button is returned per action, in the same order, which is what the index-based
		// assignments above rely on.
		var buttons = new Button[actions.Length];
		for (int i = 0; i < actions.Length; i++) {
			var label = actions[i].Key;
			// The object name drops the "[_] " marker, so "[_] Show FPS" becomes "Show FPS
			// Button", while the label text keeps the marker.
			var go = SceneKit.Make(label.Replace("[_] ", "") + " Button", panel, typeof(RectTransform), typeof(Image), typeof(Button));
			// Each button sits Row units above the one before it: with firstRow 0, the third
			// button is at y = 40.
			go.transform.localPosition = new Vector3(0f, (firstRow + i) * Row, 0f);
			Text("Label", go).text = label;
			buttons[i] = go.GetComponent<Button>();
			// A null action means no listener is added, which is how the prototypes are made.
			if (actions[i].Value != null) {
				buttons[i].onClick.AddListener(actions[i].Value);
			}
		}
		return buttons;
	}

	static GameObject UI(string name, GameObject parent)
	{
		return SceneKit.Make(name, parent, typeof(RectTransform));
	}

	static Text Text(string name, GameObject parent)
	{
		return SceneKit.Make(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
	}

	static Slider Slider(string name, GameObject parent)
	{
		return SceneKit.Make(name, parent, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
	}
}
