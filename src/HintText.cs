/*
 * Shows a tutorial hint made of a localized label and an optional animated glyph. Awake hides both
 * and disables the component, and Show enables it after a delay, so Start (and with it Setup) and
 * Update run only from then on. Setup places the glyph, picks the text key and glyph action for
 * the hint, and for touch payables starts a coroutine that moves the glyph over each floating
 * coin. Update fades the hint in once the player is close enough, then, if a stand-here is
 * required, swaps the label between the hint and a stand-here message. FadeOut fades both out and
 * destroys the object.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


// behaviour for tutorial pop-up text
public class HintText : MonoBehaviour {
    /// <summary>
    /// None hides the glyph, Under and Over only set its local height, and OnPayable acts only
    /// under the touch control scheme.
    /// </summary>
    public enum GlyphPlacement { None, Under, Over, OnPayable }
    /// <summary>
    /// Swapping is held for the 0.2 s of a cross-fade so that Update cannot start a second swap
    /// during it.
    /// </summary>
    enum State { Hidden, ShowingHint, ShowingStandHere, Swapping }

    // in per-object inspector

    [Header("Per Hint Settings")]
    public Hint hint;
    public GlyphPlacement glyphPlacement;
    /// <summary>
    /// When true, the hint text shows only while the player is within 1 unit on x; otherwise the
    /// stand-here text is shown.
    /// </summary>
    public bool requireStandHere;

    // global settings

    [Header("Global Settings")]
    public SpriteRenderer glyph;
    public AudioEmitter stepStartedSound;
    public LocalizedText localizedText;

    /// <summary>
    /// Target opacity for every fade-in of the label and the glyph.
    /// </summary>
    public float alpha = 0.7f;
    /// <summary>
    /// Compared against the distance on the x axis only.
    /// </summary>
    public float appearRange = 7.0f;

    // offset for the position of the finger pay glyph, to account for the rotation pivot offset
    Vector3 FingerGlyphOffset = new Vector3(-20, 4) / 32.0f;

    // state

    State _state;
    /// <summary>
    /// Lets Update skip the distance check and fade in on its first run.
    /// </summary>
    bool _showNow;
    bool _playSound;

    // cache

    Text _label;
    Animator _glyphAnimator;

    // loc key for the state
    string _currentHintTextKey;

    // object that handles the fade-out if any
    Tweener _tweener;
    /// <summary>
    /// Kept so OnDestroy can kill a glyph move that is still running in TapOnCoins.
    /// </summary>
    Tweener _tweenerMove;

    // lifecycle hooks

    void Awake() {
        _glyphAnimator = Require.Component<Animator>(glyph);
        _label = Require.ComponentInChildren<Text>(this);

        // A zero-length cross-fade hides the label at once; FadeIn later raises it to alpha.
        _label.CrossFadeAlpha(0, 0, false);

        // The OnComplete clears the field, so OnDestroy kills only a tween that is still live.
        _tweener = glyph.DOFade(0, 0).OnComplete(() => _tweener = null);

        // Removed again in OnDestroy; on a language change the glyph animator gets the current
        // control scheme.
        Language.OnLanguageChanged += HandleOnLanguageChanged;

        // disable script at start, the parent script will then enable it when the day arrives
        enabled = false;
    }

    /// <summary>
    /// Because Awake disables the component, Start runs only when it is first enabled, after Show's
    /// delay.
    /// </summary>
    void Start() {
        Setup();
    }

    void OnDestroy() {
        Language.OnLanguageChanged -= HandleOnLanguageChanged;

        Destroy(glyph.gameObject);

        if(_tweener != null) {
            _tweener.Kill();
            _tweener = null;
        }

        if (_tweenerMove != null) {
            _tweenerMove.Kill();
            _tweenerMove = null;
        }
    }

    void HandleOnLanguageChanged() {
        SetControlScheme(Language.controlScheme);
    }

    // public interface

    public void Show(float delay = 0.0f, bool usePlayerPosition = false, bool showNow = false, bool playSound = true) {
        // initial state - shwon right away
        _showNow = showNow;
        _playSound = playSound;

        // Only x follows the player; y and z stay as placed.
        if (usePlayerPosition) {
            Vector3 pos = transform.position;
            pos.x = Managers.kingdom.player.transform.position.x;
            transform.position = pos;
        }

        // The coroutine still runs while the component is disabled, and it is the only place that
        // enables it.
        StartCoroutine(ShowInternal(delay));
    }

    IEnumerator ShowInternal(float delay) {
        yield return new WaitForSeconds(delay);
        enabled = true;
    }

    public void Update() {
        // Nothing sets the state back to Hidden, so the fade-in happens at most once.
        if (_state == State.Hidden) {
            // check the appear conditions - distance and day, if required
            if (_showNow || Mathf.Abs(Managers.kingdom.player.transform.position.x - transform.position.x) < appearRange) {
                FadeIn();
            }

        // switch between showing hint and stand here
        } else if (requireStandHere) {
            // This 1.0 threshold is tighter than the 1.5 that FadeIn uses for the glyph.
            bool inRange = Mathf.Abs(Managers.kingdom.player.transform.position.x - transform.position.x) < 1.0f;

            if (inRange && _state == State.ShowingStandHere) {
                // The state is Swapping until the 0.2 s swap ends, so only one swap runs at a time.
                StartCoroutine(SwapToHint());
            } else if (!inRange && _state == State.ShowingHint) {
                StartCoroutine(SwapToStandHere());
            }
        }
    }

    void FadeIn() {
        _state = State.ShowingHint;

        if (_playSound) {
            stepStartedSound.Play(transform.position);
        }

        // start fade in
        _label.CrossFadeAlpha(alpha, 1.0f, false);

        // With a stand-here requirement and the player farther than 1.5, the glyph stays hidden
        // until SwapToHint fades it in.
        if (!requireStandHere || Mathf.Abs(Managers.kingdom.player.transform.position.x - transform.position.x) < 1.5f) {
            _tweener = glyph.DOFade(alpha, 1.0f).OnComplete(() => _tweener = null);
        }
    }

    public void FadeOut() {
        // When tutorial text is off, nothing fades and the object is not destroyed here.
        if (Managers.tutorial.showText) {
            StartCoroutine(FadeOutInternal());
        }
    }

    /// <summary>
    /// Waits 0.5 s, fades for 0.8 s, and destroys only after the fade, 1.3 s in all.
    /// </summary>
    IEnumerator FadeOutInternal() {
        yield return new WaitForSeconds(0.5f);

        _label.CrossFadeAlpha(0, 0.8f, false);
        _tweener = glyph.DOFade(0, 0.8f).OnComplete(() => _tweener = null);

        yield return new WaitForSeconds(0.8f);
        Destroy(gameObject);
    }

    IEnumerator SwapToHint() {
        _state = State.Swapping;
        _label.CrossFadeAlpha(0, 0.2f, false);
        yield return new WaitForSeconds(0.2f);
        // The key changes while the label is invisible, so the text switch is not seen.
        localizedText.SetKey(_currentHintTextKey);
        _label.CrossFadeAlpha(alpha, 0.2f, false);
        _tweener = glyph.DOFade(alpha, 0.2f).OnComplete(() => _tweener = null);
        _state = State.ShowingHint;
    }

    IEnumerator SwapToStandHere() {
        _state = State.Swapping;
        _label.CrossFadeAlpha(0, 0.2f, false);
        _tweener = glyph.DOFade(0, 0.2f).OnComplete(() => _tweener = null);
        yield return new WaitForSeconds(0.2f);
        localizedText.SetKey("hintStandHere");
        _label.CrossFadeAlpha(alpha, 0.2f, false);
        _state = State.ShowingStandHere;
    }

    /// <summary>
    /// Waits until the hint is showing or the payable is gone. For a price of 3 the glyph visits
    /// coins 0, 1 and 2 at 0.7 s each, then repeats.
    /// </summary>
    IEnumerator TapOnCoins(Payable payable) {
        while(_state != State.ShowingHint && payable != null) {
            yield return null;
        }

        // repeat while the payable is here
        while (payable != null) {

            // per floating token position
            for (int i = 0; i < payable.price; ++i) {

                // while this string is needed
                if (payable == null) {
                    // Leaves the coin loop; the outer loop then ends too, since payable is null.
                    break;
                }

                Vector3 targetpos = payable.FloatingCoinPosition(i) - FingerGlyphOffset;

                _tweenerMove = glyph.transform.DOMove(targetpos, 0.30f).OnComplete(() => _tweenerMove = null);
                yield return new WaitForSeconds(0.3f);

                // Replays the glyph animation at each coin.
                _glyphAnimator.SetTrigger(AnimatorParam.Reset);
                yield return new WaitForSeconds(0.4f);
            }
        }

        // still here, but payable is no more, stop the animation
        _tweener = glyph.DOFade(0, 0.2f).OnComplete(() => _tweener = null);
    }


    //
    // helpers

    void SetGlyphAction(GlyphAction action) {
        // With no placement the glyph object is inactive, so the animator is left alone.
        if (glyphPlacement != GlyphPlacement.None) {
            _glyphAnimator.SetInteger(AnimatorParam.Action, (int)action);
        }
    }

    void SetControlScheme(ControlScheme scheme) {
        if (glyphPlacement != GlyphPlacement.None) {
            _glyphAnimator.SetInteger(AnimatorParam.ControlScheme, (int)scheme);
        }
    }


    [ContextMenu("Setup")]
    void Setup() {
        // Logs each run, whether from Start or from the context menu.
        Debug.LogFormat("Setup run for {0}", this);

        // glyph
        SetControlScheme(Language.controlScheme);

        if (glyphPlacement == GlyphPlacement.None) {
            glyph.gameObject.SetActive(false);
        } else {
            glyph.gameObject.SetActive(true);
            // Over and Under change only the glyph's local y and keep x and z.
            if (glyphPlacement == GlyphPlacement.Over) {
                Vector3 pos = glyph.transform.localPosition;
                pos.y = 1.25f;
                glyph.transform.localPosition = pos;

            } else if (glyphPlacement == GlyphPlacement.Under) {
                Vector3 pos = glyph.transform.localPosition;
                pos.y = -0.375f;
                glyph.transform.localPosition = pos;

            } else if (glyphPlacement == GlyphPlacement.OnPayable && Language.controlScheme == ControlScheme.Touch) {
                // locate payable here, and attach it to it, so that the glyph moves with it
                Vector3 p0 = transform.position + new Vector3(0.0f, 4.0f);
                Vector3 p1 = transform.position - new Vector3(0.0f, 4.0f);
                // Searches 4 units above and below this position; only the first payable that can
                // currently pay gets the tapping glyph.
                Collider2D[] colliders = Physics2D.OverlapAreaAll(p0, p1, LayerMask.GetMask("Payable"));
                for (int i = 0; i < colliders.Length; ++i) {
                    var payable = colliders[i].GetComponent<Payable>();
                    if (payable != null && payable.CanPay()) {
                        StartCoroutine(TapOnCoins(payable));
                        break;
                    }
                }
            }
        }

        // label

        switch (hint) {
            case Hint.Move:
                // An empty key means no label text; see the branch at the end.
                _currentHintTextKey = string.Empty; // no text
                SetGlyphAction(GlyphAction.Move);
                break;

            case Hint.Introduction:
                // After the first playthrough the retry texts alternate by modulo, so 2 picks
                // introductionRetry and 3 picks introductionRetry2.
                if (Game.numberOfPlaythroughsInSession == 1) {
                    _currentHintTextKey = "introduction";
                } else {
                    string[] alternatives = new string[] { "introductionRetry", "introductionRetry2" };
                    _currentHintTextKey = alternatives[Game.numberOfPlaythroughsInSession % alternatives.Length];
                }
                break;

            case Hint.LightFire:
                _currentHintTextKey = "hintLightCampfire";
                SetGlyphAction(GlyphAction.Pay);
                break;

            case Hint.PromoteBeggar:
                _currentHintTextKey = "hintPromoteBeggar";
                SetGlyphAction(GlyphAction.Throw);
                break;

            case Hint.BuyBow:
                _currentHintTextKey = "hintBuyBow";
                SetGlyphAction(GlyphAction.Pay);
                break;

            case Hint.BuyHammer:
                _currentHintTextKey = "hintBuyHammer";
                SetGlyphAction(GlyphAction.PayAlt);
                break;

            case Hint.Run:
                _currentHintTextKey = "hintRun";
                SetGlyphAction(GlyphAction.Run);
                break;

            case Hint.BuildWall:
                _currentHintTextKey = "hintBuildWall";
                SetGlyphAction(GlyphAction.Pay);
                break;

            // No glyph action is set here, so the animator keeps whatever action value it already
            // has.
            case Hint.FinalHint:
                _currentHintTextKey = "hintFinal";
                break;

            case Hint.SkipIntro:
                _currentHintTextKey = "hintSkipIntro";
                SetGlyphAction(GlyphAction.SkipIntro); // deploy/eat
                break;

            case Hint.RecruitAnotherBeggar:
                _currentHintTextKey = "hintRecruitAnotherBeggar";
                SetGlyphAction(GlyphAction.Throw);
                break;

            case Hint.GetAnotherArcher:
                _currentHintTextKey = "hintGetAnotherArcher";
                SetGlyphAction(GlyphAction.PayAlt);
                break;
        }

        // An empty key clears the label text instead of looking up a key.
        if (_currentHintTextKey != string.Empty) {
            localizedText.SetKey(_currentHintTextKey);
        } else {
            localizedText.SetText(string.Empty);
        }
    }
}
