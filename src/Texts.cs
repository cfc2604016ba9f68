/*
 * Holds one language's interface strings and font settings as a ScriptableObject asset, one field
 * per menu label, intro line, tutorial hint and sign-in message. Initializers give only new assets
 * their starting values; text saved in an asset overrides them. Fields ending in _Touch or
 * _SiriRemote are alternatives to the field with the same base name.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Texts : ScriptableObject {
  public string menuConfirmNewGame = "Are you sure? All progress will be lost.";
  public string menuYes = "Yes";
  public string menuNo = "No";
  public string menuBack = "Back";
  public string menuContinue = "Continue";
  public string menuSaveAndQuit = "Save + Quit";
  public string menuNewGame = "New Game";
  public string menuMusic = "Music";
  public string menuSetBlazon = "Set Blazon";

  public FontSettings regularFont;
  public FontSettings bigTextFont;
  public FontSettings menuFont;
  public string languageName;

  [Header("Menu")] 
  public string menuRestart;
  public string menuOptions;
  public string menuSound;
  public string menuLanguage;
  public string menuFullScreen;
  public string menuZoom;
  public string menuCredits;
  
  [Header("Generic")]
  [TextArea] public string introduction;
  [TextArea] public string introductionRetry;
  [TextArea] public string introductionRetry2;

  public string gameOver;
  /// <summary>
  /// FormerlySerializedAs loads text stored under the older serialized name into this field;
  /// without it such assets would load gameWon empty.
  /// </summary>
  [FormerlySerializedAs("portalsDestroyed")] public string gameWon;

  [Header("Tutorial")]
  public string hintStandHere = "Stand here.";
  public string hintLightCampfire;
  public string hintLightCampfire_Touch;
  public string hintPromoteBeggar;
  public string hintBuyBow;
  public string hintBuyBow_Touch;
  public string hintBuyHammer;
  public string hintBuyHammer_Touch;
  public string hintRun;
  public string hintRun_SiriRemote;
  public string hintBuildWall;
  public string hintBuildWall_Touch;
  public string hintRecruitAnotherBeggar;
  public string hintGetAnotherArcher;
  public string hintCome;
  public string hintFinal;
  public string hintSkipIntro;
  public string hintSkipIntro_Touch = "Triple tap to skip";
  
  [Header("Engagement")] 
  [FormerlySerializedAs("xboxEngagement")] public string engagementKeyPrompt = "{pay} to start";
  [TextArea] public string noUserNoSaves = "Not logged in. Progress will not be saved.";
  [TextArea] public string noUserSaveLocal = "No user logged in. Progress will only be saved locally.";
  public string notLoggedIn = "Not logged in.";
  
  [Header("Meta")]
  [TextArea] public string usedCharacters;
}
