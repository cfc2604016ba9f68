/*
 * Builds the loader scene. The menu is built first, then the Loader canvas, with three splash
 * screens, a progress fill and a preview rider whose horse and hats come from GameAssets. The
 * engagement screen follows, with prompt, username, no-user panel and glyph. LinkScenePlaceholders
 * runs last, once every object in the scene exists.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The first scene: the Loader with its splash screens and progress bar, the ruler's preview on a
/// steed, the engagement screen that starts the load when nobody signs in, and the menu.
/// </summary>
public static class LoaderScene
{
	public static void Build()
	{
		MainScene.BuildMenu();
		var canvas = SceneKit.Make("Loader Canvas", (Transform)null, typeof(Canvas));

		var loaderObject = SceneKit.Make("Loader", canvas, typeof(CanvasGroup));
		var loader = loaderObject.AddComponent<Loader>();
		loader.splashScreens = new CanvasGroup[3];
		// Exactly three splash screens, matching the array size, each with a Front and a Back
		// image.
		for (int i = 0; i < 3; i++) {
			var splash = SceneKit.Make("Splash " + (i + 1), loaderObject, typeof(CanvasGroup));
			SceneKit.Make("Front", splash, typeof(Image));
			SceneKit.Make("Back", splash, typeof(Image));
			loader.splashScreens[i] = splash.GetComponent<CanvasGroup>();
		}
		loader.progressFill = SceneKit.Make("Progress Fill", loaderObject, typeof(Image)).GetComponent<Image>();

		var player = SceneKit.Make("Loader Player", loaderObject).AddComponent<LoaderPlayer>();
		player.defaultHorse = GameAssets.horse;
		player.crownHat = GameAssets.crownHat;
		player.santaHat = GameAssets.santaHat;
		loader.loaderPlayer = player;

		var engagementObject = SceneKit.Make("Engagement", canvas, typeof(Canvas), typeof(Animator));
		var engagement = engagementObject.AddComponent<Engagement>();
		engagement.promptText = SceneKit.Make("Prompt", engagementObject, typeof(LocalizedText)).GetComponent<LocalizedText>();
		// The prompt and the no-user message both use the "menuContinue" text ID.
		engagement.promptText.textID = "menuContinue";
		engagement.usernameText = SceneKit.Make("Username", engagementObject, typeof(Text)).GetComponent<Text>();
		engagement.noUserPanel = SceneKit.Make("No User", engagementObject, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		engagement.noUserPanelMessage = SceneKit.Make("Message", engagement.noUserPanel.gameObject, typeof(LocalizedText)).GetComponent<LocalizedText>();
		engagement.noUserPanelMessage.textID = "menuContinue";
		engagement.glyph = SceneKit.Make("Glyph", engagementObject, typeof(SpriteRenderer), typeof(Animator)).GetComponent<SpriteRenderer>();
		// MetaContent.SignIn receives the finished Engagement, after all its fields are set.
		MetaContent.SignIn(engagement);
		SceneKit.LinkScenePlaceholders();
	}
}
