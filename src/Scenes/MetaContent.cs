using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The content of the meta jobs: the menu texts and a second included language, the banner
/// patterns and emblems a blazon names, the control schemes the hints follow, the achievements,
/// the layout of the options and user panels, and the sign-in of the desktop scenes.
/// </summary>
public static class MetaContent
{
	/// <summary>
	/// The menu and engagement texts the code has no defaults for, and the two end texts that name
	/// the ruler, so they follow the ruler's gender.
	/// </summary>
	public static void English(Texts texts)
	{
		texts.menuRestart = "Restart";
		texts.menuOptions = "Options";
		texts.menuSound = "Sound";
		texts.menuLanguage = "Language";
		texts.menuFullScreen = "Full Screen";
		texts.menuZoom = "Zoom";
		texts.menuCredits = "Credits";
		texts.gameOver = "The [king/queen] has fallen.";
		texts.gameWon = "The [king/queen] has escaped.";
	}

	/// <summary>
	/// French, the second included language, with the fonts of the first.
	/// </summary>
	public static LanguageSetup.SystemLanguageMapping French(Texts english)
	{
		var texts = SceneKit.Asset<Texts>("French");
		texts.languageName = "Français";
		texts.regularFont = english.regularFont;
		texts.bigTextFont = english.bigTextFont;
		texts.menuFont = english.menuFont;
		texts.menuConfirmNewGame = "Êtes-vous sûr ? Toute progression sera perdue.";
		texts.menuYes = "Oui";
		texts.menuNo = "Non";
		texts.menuBack = "Retour";
		texts.menuContinue = "Continuer";
		texts.menuSaveAndQuit = "Sauver + Quitter";
		texts.menuNewGame = "Nouvelle partie";
		texts.menuMusic = "Musique";
		texts.menuSetBlazon = "Blason";
		texts.menuRestart = "Recommencer";
		texts.menuOptions = "Options";
		texts.menuSound = "Son";
		texts.menuLanguage = "Langue";
		texts.menuFullScreen = "Plein écran";
		texts.menuZoom = "Zoom";
		texts.menuCredits = "Crédits";
		texts.gameOver = "[Le roi est tombé/La reine est tombée].";
		texts.gameWon = "[Le roi s'est échappé/La reine s'est échappée].";
		texts.introduction = "Un nouveau souverain arrive.";
		texts.introductionRetry = "Un autre souverain arrive.";
		texts.introductionRetry2 = "Un souverain arrive encore.";
		texts.hintStandHere = "Restez ici.";
		texts.hintLightCampfire = "Allumez le feu de camp.";
		texts.hintLightCampfire_Touch = "Touchez le feu de camp pour l'allumer.";
		texts.hintPromoteBeggar = "Donnez des pièces aux mendiants.";
		texts.hintBuyBow = "Achetez un arc.";
		texts.hintBuyBow_Touch = "Touchez pour acheter un arc.";
		texts.hintBuyHammer = "Achetez un marteau.";
		texts.hintBuyHammer_Touch = "Touchez pour acheter un marteau.";
		texts.hintRun = "Galopez.";
		texts.hintBuildWall = "Construisez un mur.";
		texts.hintBuildWall_Touch = "Touchez pour construire un mur.";
		texts.hintRecruitAnotherBeggar = "Recrutez un autre mendiant.";
		texts.hintGetAnotherArcher = "Trouvez un autre archer.";
		texts.hintCome = "Venez.";
		texts.hintFinal = "Défendez le royaume.";
		texts.hintSkipIntro = "Maintenez pour passer.";
		texts.hintSkipIntro_Touch = "Touchez trois fois pour passer";
		texts.engagementKeyPrompt = "{pay} pour commencer";
		texts.noUserNoSaves = "Non connecté. La progression ne sera pas sauvée.";
		texts.noUserSaveLocal = "Aucun utilisateur connecté. La progression sera sauvée sur cet appareil.";
		texts.notLoggedIn = "Non connecté.";
		return new LanguageSetup.SystemLanguageMapping { included = true, texts = texts, systemLanguage = SystemLanguage.French };
	}

	/// <summary>
	/// The patterns and emblems a blazon names by description (lower case, as the parser reads
	/// them), the automatic control schemes (a joystick's kind when one connects, the keyboard when
	/// the arrow keys are used), and the achievements, logged on screen and reported to listeners.
	/// </summary>
	public static void Managers(GameObject managers)
	{
		var holder = managers.GetComponent<Holder>();
		holder.patterns = new List<BannerPattern>();
		foreach (var description in new[] { "per pale", "per fess", "quarterly" }) {
			holder.patterns.Add(new BannerPattern { sprite = SceneKit.Blank(), description = description });
		}
		holder.emblems = new List<BannerEmblem>();
		foreach (var description in new[] { "a lion", "an eagle", "a tower" }) {
			holder.emblems.Add(new BannerEmblem { sprite = SceneKit.Blank(), description = description, includeRandomly = true });
		}

		managers.GetComponent<Game>().controlSchemes = ControlScheme.Keyboard | ControlScheme.Xbox | ControlScheme.PS;

		var achievements = managers.GetComponent<AchievementManager>();
		achievements.logOnScreen = true;
		achievements.registerAchievements = true;
		achievements.achievements = new[] {
			Achievement("A New Reign", Stat.NumberOfGamesStarted, StatComparison.GreaterOrEqual, 1),
			Achievement("Gallop", Stat.Galloped, StatComparison.Equal, 1),
			Achievement("Light The Fire", Stat.LitFire, StatComparison.Equal, 1)
		};
	}

	/// <summary>
	/// The options panel beside the menu's column, one row per option (language, sound, music,
	/// zoom, full screen, blazon) with its label, and the user panel on the other side holding the
	/// user's name and buttons.
	/// </summary>
	public static void Options(Menu menu)
	{
		var options = menu.optionsPanel.gameObject;
		options.transform.localPosition = new Vector3(400, 0);
		Label("Language Name", options, 0, 0, "languageName");
		Label("Sound Label", options, -120, -40, "menuSound");
		Label("Music Label", options, -120, -80, "menuMusic");
		Label("Zoom Label", options, -120, -120, "menuZoom");
		Label("Full Screen Label", options, -120, -160, "menuFullScreen");
		Label("Blazon Label", options, -120, -200, "menuSetBlazon");
		menu.soundVolume.transform.localPosition = new Vector3(0, -40);
		menu.musicVolume.transform.localPosition = new Vector3(0, -80);
		menu.zoom.transform.localPosition = new Vector3(0, -120);
		menu.zoomButtonLeft.transform.localPosition = new Vector3(-40, -120);
		menu.zoomButtonRight.transform.localPosition = new Vector3(40, -120);
		menu.fullScreenToggle.transform.localPosition = new Vector3(0, -160);
		menu.blazonOption.localPosition = new Vector3(0, -200);

		var user = menu.userPanel.transform;
		user.localPosition = new Vector3(-400, 0);
		menu.usernameText.transform.SetParent(user, false);
		menu.usernameText.transform.localPosition = new Vector3(0, 40);
		menu.usernameText.textID = "notLoggedIn";
		menu.switchPlayerButton.transform.SetParent(user, false);
		menu.leaderboardsButton.transform.SetParent(user, false);
		menu.leaderboardsButton.transform.localPosition = new Vector3(0, -40);
		menu.achievementsButton.transform.SetParent(user, false);
		menu.achievementsButton.transform.localPosition = new Vector3(0, -80);
	}

	/// <summary>
	/// The engagement screen of the desktop scenes: the key prompt, the no-user panel's choices,
	/// and the mock user profile as the platform, signing in by itself shortly after the start.
	/// </summary>
	public static void SignIn(Engagement engagement)
	{
		engagement.promptText.textID = "engagementKeyPrompt";
		var panel = engagement.noUserPanel.gameObject;
		var yes = Button("Yes", panel, -20, -40);
		yes.onClick.AddListener(engagement.OnButtonWithoutUserYes);
		Label("Label", yes.gameObject, 0, 0, "menuYes");
		var no = Button("No", panel, 20, -40);
		no.onClick.AddListener(engagement.OnButtonWithoutUserNo);
		Label("Label", no.gameObject, 0, 0, "menuNo");
		engagement.gameObject.AddComponent<MockUserProfile>().autoSignIn = true;
	}

	/// <summary>
	/// A button at a place under the parent, for a listener to be added.
	/// </summary>
	public static Button Button(string name, GameObject parent, float x, float y)
	{
		var button = SceneKit.Make(name, parent, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
		button.transform.localPosition = new Vector3(x, y);
		return button;
	}

	static void Label(string name, GameObject parent, float x, float y, string textID)
	{
		var label = SceneKit.Make(name, parent, typeof(RectTransform), typeof(LocalizedText));
		label.transform.localPosition = new Vector3(x, y);
		label.GetComponent<LocalizedText>().textID = textID;
		label.GetComponent<LocalizedText>().fontCategory = LocalizedText.FontCategory.Menu;
	}

	static Achievement Achievement(string name, Stat stat, StatComparison comparison, float value)
	{
		var achievement = SceneKit.Asset<Achievement>(name);
		achievement.requirements = new List<AchievementRequirement> {
			new AchievementRequirement { stat = stat, comparison = comparison, val = value }
		};
		achievement.prerequisites = new List<AchievementRequirement>();
		return achievement;
	}
}
