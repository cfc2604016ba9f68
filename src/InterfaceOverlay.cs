/*
 * Drives the full-screen overlay: a darkening vignette, a day counter in lower-case Roman
 * numerals, and the game-over message with its day count and particle burst. Each Show method
 * activates the object and starts a fade coroutine, while Hide fades everything out and schedules
 * deactivation through the delayed action made in Awake. OnEnable snaps all text to transparent,
 * so every activation starts from invisible. ShowVignette stops running coroutines, cancelling a
 * day counter's pending deactivation, and OnDestroy kills a vignette tween still in flight.
 */
using System.Collections;
using DG.Tweening;
using ParticlePlayground;
using UnityEngine;
using UnityEngine.UI;

public class InterfaceOverlay : MonoBehaviour
{
    /// <summary>
    /// Static, so it affects every overlay; only the Show methods check it, and Hide still runs.
    /// </summary>
    public static bool DebugDisable = false;

    public SpriteRenderer vignette;

    public Text dayCounter;

    public Text gameOverDays;

    public Text gameOverText;

    public Image gameOverDaysPanel;

    public PlaygroundParticlesC particles;

    public Color textGlow;

    public Color textDark;

    public AudioEmitter daysAppearSound;

    public Text watermark;

    private LocalizedText _gameOverMessage;

    private Util.Delayed _deactivate;

    private Tweener _tweener;

    private void Awake()
    {
        _gameOverMessage = Require.Component<LocalizedText>(gameOverText);
        // _deactivate.Do(seconds) is used to schedule Deactivate after a delay.
        _deactivate = new Util.Delayed(Deactivate, this);
    }

    private void OnEnable()
    {
        // Make sure everything is transparent.
        dayCounter.CrossFadeAlpha(0, 0, false);
        // A zero duration makes the alpha change immediate.
        gameOverText.CrossFadeAlpha(0, 0, false);
        gameOverDays.CrossFadeAlpha(0, 0, false);
        gameOverDaysPanel.CrossFadeAlpha(0, 0, false);
    }

    public void ShowVignette()
    {
        if (DebugDisable)
        {
            return;
        }
        gameObject.SetActive(true);
        // A day counter still showing fades now, and its pending deactivation is dropped.
        StopAllCoroutines();
        dayCounter.CrossFadeAlpha(0, 1, false);
        // The tween is kept so OnDestroy can kill an unfinished fade, and it is cleared once the
        // fade completes.
        _tweener = vignette.DOFade(0.6f, 1).OnComplete(() =>
        {
            _tweener = null;
        });
    }

    public void ShowGameOverText(int numDays, Game.Result result)
    {
        if (DebugDisable)
        {
            return;
        }
        gameObject.SetActive(true);
        if (result == Game.Result.Won)
        {
            _gameOverMessage.SetKey("gameWon");
        }
        else
        {
            _gameOverMessage.SetKey("gameOver");
        }
        StartCoroutine(ShowGameOverTextInternal(numDays));
    }

    private IEnumerator ShowGameOverTextInternal(int numDays)
    {
        gameOverDays.text = Util.RomanNumeral(numDays).ToLower();
        gameOverDays.color = textGlow;
        gameOverDaysPanel.CrossFadeAlpha(1, 0.2f, false);
        gameOverText.CrossFadeAlpha(1, 2, false);
        // Timeline: panel fades in over 0.2 s and message over 2 s; at 1 s the numeral appears
        // with particles and sound; at 3 s it starts darkening over 5 s.
        yield return new WaitForSeconds(1f);
        var rectTrans = gameOverDays.GetComponent<RectTransform>();
        // Left and right edge midpoints of the text rect in local space; turning them into world
        // points gives the numeral's width in world units.
        var left = rectTrans.rect.center - new Vector2(rectTrans.rect.width / 2, 0);
        var right = rectTrans.rect.center + new Vector2(rectTrans.rect.width / 2, 0);
        var leftPos = gameOverDays.transform.TransformPoint(left);
        var rightPos = gameOverDays.transform.TransformPoint(right);
        var width = rightPos.x - leftPos.x;
        // The particle source scatters across exactly the numeral's width, centred on the source,
        // for example a width of 4 gives x from -2 to 2.
        particles.sourceScatterMin.x = -width / 2;
        particles.sourceScatterMax.x = width / 2;
        gameOverDays.CrossFadeAlpha(1, 0.1f, false);
        particles.gameObject.SetActive(true);
        daysAppearSound.Play();
        yield return new WaitForSeconds(2);
        gameOverDays.DOColor(textDark, 5);
        yield return new WaitForSeconds(3);
    }

    public void ShowDayCounter(int numDays)
    {
        if (DebugDisable)
        {
            return;
        }
        gameObject.SetActive(true);
        StartCoroutine(ShowDayCounterInternal(numDays));
    }

    private IEnumerator ShowDayCounterInternal(int numDays)
    {
        dayCounter.text = Util.RomanNumeral(numDays).ToLower();
        dayCounter.CrossFadeAlpha(1, 0.3f, false);
        // The counter stays fully visible for 10 seconds, fades out over 1 second, and the object
        // deactivates once that fade ends.
        yield return new WaitForSeconds(10f);
        dayCounter.CrossFadeAlpha(0, 1, false);
        _deactivate.Do(1f);
    }

    public void Hide(float duration = 1)
    {
        // An inactive overlay shows nothing, so there is nothing to fade or deactivate.
        if (gameObject.activeInHierarchy)
        {
            dayCounter.CrossFadeAlpha(0f, duration, false);
            gameOverText.CrossFadeAlpha(0f, duration, false);
            gameOverDays.CrossFadeAlpha(0f, duration, false);
            gameOverDaysPanel.CrossFadeAlpha(0f, duration, false);
            vignette.DOFade(0f, duration);
            // The extra 0.02 seconds makes deactivation come after the fades have finished.
            _deactivate.Do(duration + 0.02f);
        }
    }

    private void Deactivate()
    {
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Killing the pending vignette fade stops it from running on a destroyed renderer.
        if (_tweener != null)
        {
            _tweener.Kill();
            _tweener = null;
        }
    }
}
