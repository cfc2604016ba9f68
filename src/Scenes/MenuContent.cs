using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The content of the intro and the tutorial: the intro's settings and deer, the starting area's
/// game-start trigger and intro camera target, a hint text for each hint with its words, and the
/// ghost that guides the new ruler.
/// </summary>
public static class MenuContent
{
	/// <summary>
	/// The words of the intro and the tutorial hints.
	/// </summary>
	public static void English(Texts texts)
	{
		texts.introduction = "A new ruler arrives.";
		texts.introductionRetry = "Another ruler arrives.";
		texts.introductionRetry2 = "A ruler arrives once more.";
		texts.hintLightCampfire = "Light the campfire.";
		texts.hintLightCampfire_Touch = "Tap the campfire to light it.";
		texts.hintPromoteBeggar = "Drop coins for the beggars.";
		texts.hintBuyBow = "Buy a bow.";
		texts.hintBuyBow_Touch = "Tap to buy a bow.";
		texts.hintBuyHammer = "Buy a hammer.";
		texts.hintBuyHammer_Touch = "Tap to buy a hammer.";
		texts.hintRun = "Gallop.";
		texts.hintBuildWall = "Build a wall.";
		texts.hintBuildWall_Touch = "Tap to build a wall.";
		texts.hintRecruitAnotherBeggar = "Recruit another beggar.";
		texts.hintGetAnotherArcher = "Get another archer.";
		texts.hintCome = "Come.";
		texts.hintFinal = "Defend the kingdom.";
		texts.hintSkipIntro = "Hold to skip.";
	}

	/// <summary>
	/// The intro's timing and the deer it brings.
	/// </summary>
	public static void Managers(GameObject managers)
	{
		var intro = managers.GetComponent<IntroSequence>();
		intro.showSkipHintIfTutorialComplete = true;
		intro.unresponsivePeriod = 2f;
		intro.skipButtonHoldDuration = 2f;
		intro.moveHintDelay = 2f;
		intro.panDelay = 1f;
		intro.deerPrefab = TownContent.deer;
	}

	/// <summary>
	/// In the starting area: the intro camera's target on the ruler, the trigger that starts the
	/// day at the campfire, the ghost beside the ruler, and the hints where their steps happen.
	/// </summary>
	public static void BuildStart(GameObject game)
	{
		Place(SceneKit.Make("Camera Target Intro", game), -2f, 0f).tag = "CameraTargetIntro";

		var trigger = Place(SceneKit.Make("Trigger Game Start", game, typeof(BoxCollider2D), typeof(TriggerGameStart)), 0f, 0f);
		trigger.tag = "TriggerGameStart";
		trigger.GetComponent<BoxCollider2D>().isTrigger = true;
		trigger.GetComponent<BoxCollider2D>().size = new Vector2(2f, 4f);
		trigger.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 2f);

		Place(Ghost(game), -4f, 0f);

		HintAt(game, Hint.Introduction, -2f, HintText.GlyphPlacement.None);
		HintAt(game, Hint.SkipIntro, -2f, HintText.GlyphPlacement.Under, 2f);
		HintAt(game, Hint.Move, -2f, HintText.GlyphPlacement.Under, 2f);
		HintAt(game, Hint.LightFire, 0f, HintText.GlyphPlacement.Under);
		HintAt(game, Hint.PromoteBeggar, -8f, HintText.GlyphPlacement.Under);
		HintAt(game, Hint.BuyBow, 4f, HintText.GlyphPlacement.Under);
		HintAt(game, Hint.BuyHammer, -4f, HintText.GlyphPlacement.Under);
		HintAt(game, Hint.BuildWall, 9f, HintText.GlyphPlacement.Under);
		HintAt(game, Hint.Run, 0f, HintText.GlyphPlacement.Under);
		HintAt(game, Hint.RecruitAnotherBeggar, -8f, HintText.GlyphPlacement.Under);
		HintAt(game, Hint.GetAnotherArcher, 4f, HintText.GlyphPlacement.Under);
		HintAt(game, Hint.FinalHint, 0f, HintText.GlyphPlacement.None);
	}

	/// <summary>
	/// A hint above the ground: its label and the glyph of the key it asks for.
	/// </summary>
	static HintText HintAt(GameObject game, Hint hint, float x, HintText.GlyphPlacement glyph, float y = 3f)
	{
		var go = Place(SceneKit.Make("Hint " + hint, game), x, y);
		var label = SceneKit.Make("Label", go, typeof(RectTransform), typeof(LocalizedText));
		var text = go.AddComponent<HintText>();
		text.hint = hint;
		text.glyphPlacement = glyph;
		text.localizedText = label.GetComponent<LocalizedText>();
		text.localizedText.textID = "hintStandHere";
		text.glyph = SceneKit.Make("Glyph", go, typeof(SpriteRenderer), typeof(Animator)).GetComponent<SpriteRenderer>();
		SceneKit.LinkPlaceholders(go);
		return text;
	}

	/// <summary>
	/// The ghost of an earlier ruler, with the beckoning word it shows.
	/// </summary>
	static GameObject Ghost(GameObject game)
	{
		var go = SceneKit.Make("Ghost", game, typeof(SpriteFX), typeof(Animator), typeof(Mover), typeof(BoxCollider2D));
		go.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(1f, 2f);
		go.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 1f);
		go.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 0.5f);
		var beckon = SceneKit.Make("Beckon", go, typeof(Canvas));
		SceneKit.Make("Text", beckon, typeof(RectTransform), typeof(LocalizedText)).GetComponent<LocalizedText>().textID = "hintCome";
		go.AddComponent<Ghost>().ghostColor = new Color(1f, 1f, 1f, 0.5f);
		return go;
	}

	static GameObject Place(GameObject go, float x, float y)
	{
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}
}
