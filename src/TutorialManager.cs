/*
 * Runs a linear tutorial. StartTutorial turns off coin dropping and every payable, then runs one
 * step at a time. StartStep shows a step's hint and opens the payables it needs, and CompleteStep
 * finishes the step once a change reported by Stats shows the player has done it. Each completion
 * calls StartNextStep, which starts the first required step in enum order that isn't completed;
 * when none remain it calls CompleteTutorial. Whether a payable is open comes from a default flag
 * plus a set of per-tag exceptions, and every change is announced through OnPayableEnabledChange.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : Manager {
  public static readonly string PPTutorialCompleted = "TutorialCompleted";

  /// <summary>
  /// StartNextStep runs the required steps in declaration order, so reordering members reorders the
  /// tutorial. It never starts the three steps listed in optional.
  /// </summary>
  public enum Step {
    Introduction,
    LightCampfire,
    RecruitBeggars,
    BuyBow,
    PeasantBecameArcher,
    BuyHammer,
    PeasantBecameWorker,
    BuildWall,
    Run,
    SkipIntro,
    Move,
    RecruitAnotherBeggar,
    GetAnotherArcher,
    Final
  }

  private HintText _introduction;
  private HintText _hintLightCampfire;
  private HintText _hintRecruitBeggar;
  private HintText _hintBuyBow;
  private HintText _hintBuyHammer;
  private HintText _hintRun;
  private HintText _hintBuildWall;
  private HintText _hintFinal;
  private HintText _hintMove;
  private HintText _hintSkipIntro;
  private HintText _hintRecruitAnotherBeggar;
  private HintText _hintGetAnotherArcher;

  /// <summary>
  /// A step can land here without ever having been in _inProgress, when its stat condition was met
  /// before it started; StartStep then skips it.
  /// </summary>
  private HashSet<Step> _completed;
  private HashSet<Step> _inProgress;
  private HashSet<string> _payableEnabledExceptions;

  public bool isCompleted { get; private set; }
  private bool _inTutorial = false;

  public bool showText = true;

  private bool _payablesEnabledByDefault = true;

  public HintText ghostHint { get; private set; }

  public static HashSet<Step> optional = new HashSet<Step> {
    Step.SkipIntro,
    Step.Move,
    Step.Introduction
  };

  public override void Init() {
    _completed = new HashSet<Step>();
    _inProgress = new HashSet<Step>();
    _payableEnabledExceptions = new HashSet<string>();
  }

  private void OnEnable() {
    Stats.OnStatChanged += HandleOnStatChanged;
  }

  private void OnDisable() {
    Stats.OnStatChanged -= HandleOnStatChanged;
  }

  /// <summary>
  /// Each check tests the stat's current value, not the size of the change. So a step whose
  /// condition already holds is marked completed on the next change of that stat, even before it
  /// starts. For example, Peasants at 2 or more completes RecruitBeggars.
  /// </summary>
  private void HandleOnStatChanged(Stat stat) {
    if (stat == Stat.Archers && Managers.stats.GetInt(stat) >= 1) {
      CompleteStep(Step.PeasantBecameArcher);
    }
    if (stat == Stat.LitFire && Managers.stats.GetBool(stat)) {
      CompleteStep(Step.LightCampfire);
    }

    if (stat == Stat.IntroDone && Managers.stats.GetBool(stat)) {
      CompleteStep(Step.SkipIntro);
      CompleteStep(Step.Move);
      CompleteStep(Step.Introduction);
    }

    if (stat == Stat.BowsBought && Managers.stats.GetInt(stat) >= 1) {
      CompleteStep(Step.BuyBow);
    }
    if (stat == Stat.HammersBought && Managers.stats.GetInt(stat) >= 1) {
      CompleteStep(Step.BuyHammer);
    }
    if (stat == Stat.WallsBuilt && Managers.stats.GetInt(stat) >= 1) {
      CompleteStep(Step.BuildWall);
    }
    if (stat == Stat.Peasants && Managers.stats.GetInt(stat) >= 2) {
      CompleteStep(Step.RecruitBeggars);
    }
    if (stat == Stat.Galloped && Managers.stats.GetBool(stat)) {
      CompleteStep(Step.Run);
    }
    if (stat == Stat.Workers && Managers.stats.GetInt(stat) >= 1) {
      CompleteStep(Step.PeasantBecameWorker);
    }
    // This is guarded by _inProgress because one peasant already satisfies the check. Without the
    // guard, any earlier peasant change would mark the step completed, and StartStep would then
    // skip it.
    if (stat == Stat.Peasants && Managers.stats.GetInt(stat) >= 1) {
      if (_inProgress.Contains(Step.RecruitAnotherBeggar)) {
        CompleteStep(Step.RecruitAnotherBeggar);
      }
    }
    if (stat == Stat.Archers && Managers.stats.GetInt(stat) >= 2) {
      CompleteStep(Step.GetAnotherArcher);
    }
  }

  /// <summary>
  /// Scans the scene on each StartTutorial. A hint kind with no matching object leaves its field
  /// null, so every hint a started step shows must exist in the scene; FadeHint tolerates a missing
  /// one.
  /// </summary>
  private void FindHints() {
    HintText[] hints = FindObjectsOfType<HintText>();
    foreach (HintText hint in hints) {
      switch (hint.hint) {
        case Hint.Introduction:
          _introduction = hint;
          break;
        case Hint.LightFire:
          _hintLightCampfire = hint;
          break;
        case Hint.PromoteBeggar:
          _hintRecruitBeggar = hint;
          break;
        case Hint.BuyBow:
          _hintBuyBow = hint;
          break;
        case Hint.BuyHammer:
          _hintBuyHammer = hint;
          break;
        case Hint.Run:
          _hintRun = hint;
          break;
        case Hint.BuildWall:
          _hintBuildWall = hint;
          break;
        case Hint.FinalHint:
          _hintFinal = hint;
          break;
        case Hint.Move:
          _hintMove = hint;
          break;
        case Hint.SkipIntro:
          _hintSkipIntro = hint;
          break;
        case Hint.RecruitAnotherBeggar:
          _hintRecruitAnotherBeggar = hint;
          break;
        case Hint.GetAnotherArcher:
          _hintGetAnotherArcher = hint;
          break;
      }
    }
  }

  /// <summary>
  /// Clearing both sets restarts progress from nothing. StartNextStep then begins LightCampfire,
  /// the first required step, and coin dropping returns when that step completes.
  /// </summary>
  public void StartTutorial() {
    FindHints();
    _inTutorial = true;
    Managers.kingdom.player.coinDroppingEnabled = false;
    SetAllPayablesEnabled(false);
    _completed.Clear();
    _inProgress.Clear();
    StartNextStep();
  }

  /// <summary>
  /// Passes false so that none of these completions calls StartNextStep, which would re-enter
  /// CompleteTutorial. It forces in-progress steps and every unfinished required step, and leaves
  /// unfinished optional ones alone. The preference is written only the first time this instance
  /// completes.
  /// </summary>
  public void CompleteTutorial() {
    foreach (Step step in System.Enum.GetValues(typeof(Step))) {
      if (_inProgress.Contains(step) || (!_completed.Contains(step) && !optional.Contains(step))) {
        CompleteStep(step, false);
      }
    }
    _inTutorial = false;
    if (!isCompleted) {
      isCompleted = true;
      PrefsStore.SetInt(PPTutorialCompleted, 1);
    }
    SetAllPayablesEnabled(true);
    Managers.kingdom.player.coinDroppingEnabled = true;
  }

  /// <summary>
  /// Does nothing outside a tutorial, and a completed step is never restarted.
  /// </summary>
  public void StartStep(Step step) {
    if (!_inTutorial) {
      return;
    }
    if (_completed.Contains(step)) {
      Debug.LogFormat("Step {0} already completed", step);
      return;
    }
    Debug.LogFormat("Tutorial: Starting '{0}'", step);
    _completed.Remove(step);
    _inProgress.Add(step);
    switch (step) {
      case Step.Introduction:
        ShowHint(_introduction, useGhost: false, showNow: true, playSound: false);
        break;
      case Step.LightCampfire:
        SetPayableTagEnabled("Campfire", true);
        ShowHint(_hintLightCampfire);
        break;
      case Step.RecruitBeggars:
        ShowHint(_hintRecruitBeggar, delay: 1f);
        break;
      case Step.BuyBow:
        StartCoroutine(EnableShop("ShopBow", _hintBuyBow));
        break;
      case Step.PeasantBecameArcher:
        SetPayableTagEnabled("ShopBow", false);
        break;
      case Step.BuyHammer:
        StartCoroutine(EnableShop("ShopHammer", _hintBuyHammer));
        break;
      case Step.PeasantBecameWorker:
        SetPayableTagEnabled("ShopHammer", false);
        break;
      case Step.BuildWall:
        SetPayableTagEnabled("WallFoundation", true);
        ShowHint(_hintBuildWall);
        break;
      case Step.Run:
        ShowHint(_hintRun, delay: 5f, usePlayerPosition: true);
        break;
      case Step.RecruitAnotherBeggar:
        // Tops the wallet up to 4 coins when the player holds fewer (1 becomes 4) and leaves
        // larger amounts alone.
        int coins = Managers.kingdom.player.coins;
        if (coins < 4)
          Managers.kingdom.player.GetComponent<Wallet>().coins = 4;
        ShowHint(_hintRecruitAnotherBeggar);
        break;
      case Step.GetAnotherArcher:
        ShowHint(_hintGetAnotherArcher);
        break;
      case Step.Final:
        ShowHint(_hintFinal, delay: 2f, usePlayerPosition: true);
        // Final has no stat trigger, so this timer completes it 15 seconds later. That
        // completion's StartNextStep finds nothing left and calls CompleteTutorial.
        StartCoroutine(CompleteStepWithDelay(Step.Final, delay: 15f));
        break;
      case Step.Move:
        ShowHint(_hintMove, useGhost: false, showNow: true, playSound: false);
        break;
      case Step.SkipIntro:
        ShowHint(_hintSkipIntro, useGhost: false, showNow: true, playSound: false);
        break;
    }
  }

  IEnumerator CompleteStepWithDelay(Step step, float delay) {
    yield return new WaitForSeconds(delay);
    CompleteStep(step);
  }

  /// <summary>
  /// Marks the step completed even if it never started. The hint fade and the per-step side effects
  /// run only when the step was actually in progress, and StartNextStep runs either way when
  /// requested.
  /// </summary>
  private void CompleteStep(Step step, bool startNextStep = true) {
    if (!_completed.Contains(step)) {
      _completed.Add(step);
      if (_inProgress.Remove(step)) {
        Debug.LogFormat("Tutorial Completing '{0}'", step);
        switch (step) {
          case Step.Introduction:
            FadeHint(_introduction);
            break;
          case Step.LightCampfire:
            FadeHint(_hintLightCampfire);
            Managers.kingdom.player.coinDroppingEnabled = true;
            break;
          case Step.RecruitBeggars:
            FadeHint(_hintRecruitBeggar);
            break;
          case Step.BuyBow:
            FadeHint(_hintBuyBow);
            break;
          case Step.PeasantBecameArcher:
            break;
          case Step.BuyHammer:
            FadeHint(_hintBuyHammer);
            break;
          case Step.PeasantBecameWorker:
            break;
          case Step.BuildWall:
            // Reopens both shops, which were closed again when their PeasantBecame steps started.
            SetPayableTagEnabled("ShopBow", true);
            SetPayableTagEnabled("ShopHammer", true);
            FadeHint(_hintBuildWall);
            break;
          case Step.Run:
            FadeHint(_hintRun);
            break;
          case Step.RecruitAnotherBeggar:
            FadeHint(_hintRecruitAnotherBeggar);
            break;
          case Step.GetAnotherArcher:
            FadeHint(_hintGetAnotherArcher);
            break;
          case Step.Final:
            FadeHint(_hintFinal);
            break;
          case Step.Move:
            FadeHint(_hintMove);
            break;
          case Step.SkipIntro:
            FadeHint(_hintSkipIntro);
            break;
        }
      }
    }
    if (startNextStep) {
      StartNextStep();
    }
  }

  public void SetPayableTagEnabled(string tag, bool enabled) {
    // The XOR is true when the requested state differs from the default, which makes the tag an
    // exception. For example, with the default false, enabling "Campfire" adds it, and disabling
    // it again removes it.
    if (_payablesEnabledByDefault ^ enabled) {
      _payableEnabledExceptions.Add(tag);
    } else {
      _payableEnabledExceptions.Remove(tag);
    }
    if (OnPayableEnabledChange != null) {
      OnPayableEnabledChange();
    }
  }

  public bool IsPayableEnabled(string tag) {
    if (_payablesEnabledByDefault) {
      return !_payableEnabledExceptions.Contains(tag);
    } else {
      return _payableEnabledExceptions.Contains(tag);
    }
  }

  public void SetAllPayablesEnabled(bool enabled) {
    _payablesEnabledByDefault = enabled;
    _payableEnabledExceptions.Clear();
    if (OnPayableEnabledChange != null) {
      OnPayableEnabledChange();
    }
  }

  public static event System.Action OnPayableEnabledChange;

  /// <summary>
  /// Hints that use the ghost become ghostHint; intro-style hints pass false and leave ghostHint
  /// unchanged.
  /// </summary>
  private void ShowHint(HintText hint, bool useGhost = true, float delay = 0, bool usePlayerPosition = false, bool showNow = false, bool playSound = true) {
    if (useGhost) {
      ghostHint = hint;
    }
    hint.Show(delay, usePlayerPosition, showNow, playSound);
  }

  private void FadeHint(HintText hint) {
    if (hint != null) {
      // Clears ghostHint only when it is this hint, so fading an unrelated hint keeps the current
      // one.
      if (ghostHint == hint) {
        ghostHint = null;
      }
      hint.FadeOut();
    }
  }

  public void CompleteCurrentSteps() {
    // Iterates over a copy because CompleteStep removes from _inProgress and may start the next
    // step, which adds to it. Changing a HashSet during foreach throws.
    List<Step> currentSteps = new List<Step>(_inProgress);
    foreach (Step step in currentSteps) {
      CompleteStep(step);
    }
  }

  /// <summary>
  /// Any required step still running blocks progress, while optional steps in progress don't. When
  /// no required step is left incomplete, the tutorial ends.
  /// </summary>
  private void StartNextStep() {
    bool requiredStepInProgress = false;
    foreach (Step step in _inProgress) {
      if (!optional.Contains(step)) {
        requiredStepInProgress = true;
      }
    }
    if (!requiredStepInProgress) {
      foreach (Step step in System.Enum.GetValues(typeof(Step))) {
        if (!_completed.Contains(step) && !optional.Contains(step)) {
          StartStep(step);
          return;
        }
      }
      CompleteTutorial();
    }
  }

  /// <summary>
  /// Enables the shop tag first, then checks once a second until an object with that tag carrying
  /// PayableShop exists. Only then does it show the hint, after a 1 second delay.
  /// </summary>
  IEnumerator EnableShop(string shopTag, HintText hint) {
    SetPayableTagEnabled(shopTag, true);
    while (true) {
      GameObject shop = GameObject.FindGameObjectWithTag(shopTag);
      if (shop != null && shop.GetComponent<PayableShop>() != null) {
        ShowHint(hint, delay: 1f);
        break;
      }
      yield return new WaitForSeconds(1f);
    }
  }
}
