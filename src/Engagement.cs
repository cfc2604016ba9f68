using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text.RegularExpressions;

public class Engagement : MonoBehaviour {
    private static readonly string MainScene = "main";
    public static Engagement instance { get; private set; }

    private static int SPFontParams;

    public LocalizedText promptText;
    public Text usernameText;
    public CanvasGroup noUserPanel;
    public LocalizedText noUserPanelMessage;
    public SpriteRenderer glyph;

    private Canvas _canvas;
    private Animator _animator;
    private IUserProfilePlatform _profile;
    private Util.Delayed _disableCanvas;
    private Util.Delayed _hideAndLoad;
    private string _currentGameUserID;

    // Engagement doesn't inject the data necessary to save for things like the user declining to enter a username.
    // Save this state to know if we tried to engage or not.
    private bool _engagementStarted = false;
    private bool _confirmPlayingWithoutSignin;
    private bool _visible;

    private void Awake () {
        instance = this;

        // The shader property ID is cached once because Update uses it every frame while visible.
        SPFontParams = Shader.PropertyToID("_FontParams");
        Holder.InitializePixelFonts();

        _animator = Require.Component<Animator>(this);
        _canvas = Require.Component<Canvas>(this);

        // The canvas starts off and everything starts transparent; StartEngagement and the fade
        // methods reveal them.
        _canvas.enabled = false;

        _disableCanvas = new Util.Delayed(DisableCanvas, this);
        _hideAndLoad = new Util.Delayed(LoadAndHide, this);

        noUserPanel.gameObject.SetActive(false);
        HideText(promptText.textComponent);
        HideText(usernameText);
        HideSprite(glyph);
        HandleOnLanguageChanged();
        // Updates the glyph whenever the language changes, since the control scheme is read from
        // Language.
        Language.OnLanguageChanged += HandleOnLanguageChanged;
    }

    private void Start() {
        StartCoroutine(LoadIfNoEngagement());
    }

    private void OnDestroy() {
        Language.OnLanguageChanged -= HandleOnLanguageChanged;
    }

    private void Update() {
        if (_visible) {
            // Keep this effect seamless over time so there's not a pop.
            promptText.textComponent.material.SetVector(SPFontParams, new Vector4(0f, 0f, Time.unscaledTime));
        }
    }

    private void HandleOnLanguageChanged() {
        Animator iconAnimator = glyph.GetComponent<Animator>();
        iconAnimator.SetInteger(AnimatorParam.ControlScheme, (int)Language.controlScheme);
        iconAnimator.SetInteger(AnimatorParam.Action, (int)GlyphAction.Begin);
    }

    private IEnumerator LoadIfNoEngagement() {
        // When this script runs on Awake, injection hasn't necessarily been set up
        // We can only be sure it has if it's run in Start
        // So wait for Start and then check if Engagment has been triggered (through an animation)
        yield return null;
        // Nothing started engagement during the first frame, so the game loads straight away
        // without the sign-in screen.
        if (!_engagementStarted) {
            Load();
        }
    }

    public void RegisterUserProfilePlatform(IUserProfilePlatform profilePlatform) {
        _profile = profilePlatform;
        // Sign-in results arrive through this event; RequestSignIn needs this registration first
        // since _profile is used without a null check there.
        _profile.OnSignInComplete += HandleOnSignInComplete;
    }

    public void StartEngagement(bool promptForKey = false, bool confirmPlayingWithoutSignin = true) {
        _engagementStarted = true;
        _confirmPlayingWithoutSignin = confirmPlayingWithoutSignin;
        Debug.LogFormat("Starting Engagement (promptForKey={0})", promptForKey);
        Show();
        // The prompt and glyph are only activated when a key press is asked for.
        promptText.gameObject.SetActive(promptForKey);
        glyph.gameObject.SetActive(promptForKey);
        if (promptForKey) {
            FadeInText(promptText.textComponent, 1f);
            FadeInSprite(glyph, 1f);
        }
        HideText(usernameText);
    }

    private void Show() {
        _visible = true;

        // Show menu to avoid letting the player pause the game during engagement
        if (Managers.game != null) {
            if (Managers.game.menuState == Game.MenuState.None) {
                Managers.game.ShowMenu();
            }

            Managers.game.SetMenuInteractable(false);
        }

        // Aborting the pending disable keeps a Hide issued just before from switching the canvas
        // off after it is shown again.
        _disableCanvas.Abort();
        _canvas.enabled = true;
        // Opened is false while the screen is up; Hide sets it true to play the closing animation.
        _animator.SetBool(AnimatorParam.Opened, false);
    }

    public void HideEngagementText() {
        FadeOutSprite(glyph, 0.3f);
        FadeOutText(promptText.textComponent, 0.3f);
    }

    #region Actions used by Animator

    public void RequestSignIn() {
        Show();
        _profile.InitiateSignIn();
    }

    public void ShowLeaderboards() {
        if (_profile != null) {
            _profile.ShowLeaderboards();
        }
    }

    public void ShowAchievements() {
        if (_profile != null) {
            _profile.ShowAchievements();
        }
    }

    #endregion

    #region Callbacks from a Platform

    private void HandleOnSignInComplete() {
        bool isUserSignedIn = _profile.IsUserSignedIn();
        Debug.LogFormat(this, "Sign in Complete. IsUserSignedIn(): {0} _currentGameUserID: {1} GetUserID(): {2}", isUserSignedIn, _currentGameUserID, _profile.GetUserID());

        // Update state of UI (used for steam achievement panel)
        Menu.instance.ShowUserPanel(_profile, TrimUsername(_profile.GetUsername()));

        if(isUserSignedIn) {
            // A new user ID means a different profile than the one the game was loaded for, so the
            // game restarts under it; the same ID only closes the screen.
            if (_profile.GetUserID() != _currentGameUserID) {
                _currentGameUserID = _profile.GetUserID();
                ShowUsername(_profile.GetUsername());
                // The 3 second delay leaves the faded-in username readable before the load and
                // hide.
                _hideAndLoad.Do(3f);
            } else {
                // We assume this is OK to call while Loading is in progress.
                Hide();
            }
        } else {
            // user is not signed in
            if (Managers.game == null || _currentGameUserID != null) {
                // We started in the profile modal and need to load the game now.
                // OR we had signed in before but no longer are.
                // OR we want to confirm if the user really wants to play without signing in.
                if (_confirmPlayingWithoutSignin) {
                    ShowConfirmNoUser();
                } else {
                    LoadAndHide();
                }
            } else {
                // We started in the game and now just want to close the profile modal.
                Hide();
            }
        }
    }

    #endregion

    private void Load() {
        if (Managers.game != null) {
            Managers.game.RestartAndLoad();
        } else {
            Loader.instance.Load(true);
        }
    }

    private void ShowUsername (string name) {
        usernameText.text = TrimUsername(name);
        FadeInText(usernameText, 0.3f);
    }

    private string TrimUsername(string name) {
        // A null name yields an empty string so the label and user panel never receive null.
        if (name == null) {
            return string.Empty;
        }

        // if the username is too long, lop off after 16 chars and add an ellipsis
        if (name.Length > 16) {
            name = name.Substring(0, 16);
            name += "...";
        }

        // Valid Set:   [\u00C0-\u00D6\u00D8-\u00F6\u00F8-\u00FE]

        // escape special characters for regex
        string special = Regex.Escape(" !()+,-.:;?@");
        string uni = @"A-Za-z0-9\u00C0-\u00D6\u00D8-\u00F6\u00F8-\u00FE";
        // Every character outside letters, digits, the listed punctuation and the Latin-1 letter
        // ranges becomes "¬", so the pixel font only receives glyphs from this set.
        name = Regex.Replace(name, "[^" + special + uni + "]", "¬");
        return name;
    }

    private void ShowConfirmNoUser() {
        // Change local storage message depending on if we can access it
        if (Filer.CanAccessLocalStorage()) {
            noUserPanelMessage.SetKey("noUserSaveLocal");
        } else {
            noUserPanelMessage.SetKey("noUserNoSaves");
        }

        // Prepare and show confirm panel.
        noUserPanel.interactable = true;
        noUserPanel.gameObject.SetActive(true);
        noUserPanel.alpha = 0f;
        StartCoroutine(FadePanel(noUserPanel, 1f, 0.2f));
    }

    private void LoadAndHide() {
        Load();
        Hide();
    }

    private void Hide() {
        // Interactivity is restored only when the menu is still open.
        if (Managers.game != null && Managers.game.menuState != Game.MenuState.None) {
            Managers.game.SetMenuInteractable(true);
        }

        _animator.SetBool(AnimatorParam.Opened, true);
        FadeOutText(promptText.textComponent, 0.3f);
        FadeOutText(usernameText, 0.3f);
        FadeOutSprite(glyph, 0.3f);
        // The 0.5 second delay outlasts the 0.3 second fades so they finish before the canvas
        // turns off.
        _disableCanvas.Do(0.5f);
    }

    private IEnumerator DisableCanvasLater() {
        yield return new WaitForSecondsRealtime(0.5f);
        _visible = false;
        _canvas.enabled = false;
    }

    private void DisableCanvas() {
        _canvas.enabled = false;
    }

    public string GetUsername() {
        if (_profile != null && _profile.IsUserSignedIn()) {
            return _profile.GetUsername();
        } else {
            return null;
        }
    }

    public void OnButtonWithoutUserYes() {
        StartCoroutine(FadePanel(noUserPanel, 0f, 0.2f));
        // Clearing the ID makes a later sign-in with any profile count as a change and trigger a
        // reload.
        _currentGameUserID = null;
        LoadAndHide();
    }

    public void OnButtonWithoutUserNo(){
        StartCoroutine(FadePanel(noUserPanel, 0, 0.2f));
        // Declining to play without a profile restarts the sign-in request.
        RequestSignIn();
    }

    #region fading methods

    private void FadeInText(Text text, float duration) {
        StartCoroutine(FadeText(text, 1f, 0f, duration));
    }

    private void FadeOutText(Text text, float duration) {
        // Fading out starts from the current alpha, so an interrupted fade-in does not jump to
        // full opacity first.
        StartCoroutine(FadeText(text, 0f, text.color.a, duration));
    }

    private void HideText(Text text) {
        var color = text.color;
        color.a = 0f;
        text.color = color;
    }

    /// <summary>
    /// Time.unscaledDeltaTime keeps fades running while the game is paused or time-scaled; the
    /// final assignment lands exactly on endAlpha even with zero duration.
    /// </summary>
    private IEnumerator FadeText(Text text, float endAlpha, float startAlpha, float duration) {
        var color = text.color;
        color.a = startAlpha;
        float elapsed = 0f;
        while (elapsed < duration) {
            color.a = Mathf.Lerp(startAlpha, endAlpha, elapsed / duration);
            text.color = color;
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        color.a = endAlpha;
        text.color = color;
    }

    private void HideSprite(SpriteRenderer sprite) {
        var color = sprite.color;
        color.a = 0f;
        sprite.color = color;
    }

    private void FadeInSprite(SpriteRenderer sprite, float duration) {
        StartCoroutine(FadeSprite(sprite, 1f, 0f, duration));
    }

    private void FadeOutSprite(SpriteRenderer sprite, float duration) {
        StartCoroutine(FadeSprite(sprite, 0f, sprite.color.a, duration));
    }

    private IEnumerator FadeSprite(SpriteRenderer sprite, float endAlpha, float startAlpha, float duration) {
        var color = sprite.color;
        color.a = startAlpha;
        float elapsed = 0f;
        while (elapsed < duration) {
            color.a = Mathf.Lerp(startAlpha, endAlpha, elapsed / duration);
            sprite.color = color;
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        color.a = endAlpha;
        sprite.color = color;
    }

    // Function to fade pop up panels in and out.
    private IEnumerator FadePanel(CanvasGroup panel, float targetAlpha, float duration) {
        float elapsed = 0f;
        float startAlpha = panel.alpha;

        while (elapsed < duration) {
            // Elapsed is added before the lerp, so the first frame is already partway and t can
            // exceed 1 on the last pass; Lerp clamps it.
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / duration;

            // Adjust the panel's alpha value.
            panel.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);

            yield return null;
        }

        // Ensure the panel's alpha value is exactly the target alpha.
        panel.alpha = targetAlpha;

        // Fully faded panels are deactivated and made non-interactive so their buttons can't be
        // hit while invisible.
        if(targetAlpha == 0){
            panel.gameObject.SetActive(false);
            panel.interactable = false;
        }

        if(targetAlpha == 1){
            // Selecting the first Selectable gives gamepad and keyboard focus to the panel; this
            // throws if the panel has no Selectable child.
            Selectable firstButton = panel.GetComponentInChildren<Selectable>();
            firstButton.Select();
        }
    }
    #endregion
}
