/*
 * Drives per-sprite visual effects on the SpriteRenderer: alpha fades, plus recolor,
 * ambient-response and overlay values written into the renderer's material. Fades use one
 * coroutine slot and overlay effects use another, and starting a new effect of either kind stops
 * the one already in that slot. Overlay changes switch the renderer between the material it had at
 * Awake and a per-renderer instance. It goes back to the shared material only when the overlay is
 * fully transparent and no recolor or ambient-response setter has been used. Awake must run before
 * any property is touched, since it caches the renderer and the shader property IDs.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteFX : MonoBehaviour
{
    public enum EndAction { None, Deactivate, Destroy };

    /// <summary>
    /// Shader property IDs filled in by every instance's Awake; they are static, so all instances
    /// share the same values.
    /// </summary>
    private static int SPRecolorA;
    private static int SPRecolorB;
    private static int SPOverlay;
    private static int SPAmbientResponse;

    private EndAction _endAction;
    private float _timeRemaining;
    private float _targetAlpha;

    private Coroutine _fadeRoutine;

    private SpriteRenderer _renderer;
    private Coroutine _overlayRoutine;
    private Color _recolorA = new Color(1, 1, 0, 1);
    private Color _recolorB = new Color(.9f, .7f, .5f, 0);
    private Color _overlay = new Color(0, 0, 0, 0);

    private Material _sharedMaterial;
    private Material _instancedMaterial;
    /// <summary>
    /// Set by the recolor and ambient-response setters and never cleared here; once it is true, a
    /// zero overlay alpha no longer restores the shared material.
    /// </summary>
    private bool _deviatesFromSharedMaterial;

    /// <summary>
    /// Alpha captured in Awake; FadeIn and FadeInFromTransparent fade back to it, and OnDisable
    /// restores it.
    /// </summary>
    private float _originalAlpha = 1;

    public float alpha
    {
        get { return _renderer.color.a; }
        set
        {
            var color = _renderer.color;
            color.a = value;
            _renderer.color = color;
        }
    }

    public Color recolorA
    {
        get { return _recolorA; }
        set
        {
            // Reading Renderer.material makes Unity give this renderer its own material copy, so
            // the flag records that the shared material no longer matches what is shown.
            _deviatesFromSharedMaterial = true;
            _recolorA = value;
            _renderer.material.SetColor(SPRecolorA, _recolorA);
        }
    }

    public Color recolorB
    {
        get { return _recolorB; }
        set
        {
            _deviatesFromSharedMaterial = true;
            _recolorB = value;
            _renderer.material.SetColor(SPRecolorB, _recolorB);
        }
    }

    public float ambientResponse
    {
        get { return _renderer.material.GetFloat(SPAmbientResponse); }
        set
        {
            _renderer.material.SetFloat(SPAmbientResponse, value);
            _deviatesFromSharedMaterial = true;
        }
    }

    public Color overlay
    {
        get { return _overlay; }
        set
        {
            _overlay = value;
            // A fully transparent overlay with no other material changes goes back to the shared
            // material. Otherwise the cached instance is reattached if there is one; if not,
            // reading material creates one, and it is cached so later overlay changes reuse it
            // instead of making another copy.
            if (value.a == 0 && !_deviatesFromSharedMaterial)
                ResetSharedMaterial();
            else
            {
                SetInstancedMaterial();
                _renderer.material.SetColor(SPOverlay, _overlay);
                _instancedMaterial = _renderer.material;
            }
        }
    }

    public float overlayAlpha
    {
        get { return _overlay.a; }
        set
        {
            _overlay.a = value;
            if (value == 0 && !_deviatesFromSharedMaterial)
                ResetSharedMaterial();
            else
            {
                SetInstancedMaterial();
                _renderer.material.SetColor(SPOverlay, _overlay);
                _instancedMaterial = _renderer.material;
            }
        }
    }

    #region Initialization

    private void Awake()
    {
        SPRecolorA = Shader.PropertyToID("_RecolorA");
        SPRecolorB = Shader.PropertyToID("_RecolorB");
        SPOverlay = Shader.PropertyToID("_Overlay");
        SPAmbientResponse = Shader.PropertyToID("_AmbientResponse");

        _renderer = Require.Component<SpriteRenderer>(this);
        _sharedMaterial = _renderer.sharedMaterial;
        // Captured after the renderer is cached, since the alpha property reads the renderer's
        // color.
        _originalAlpha = alpha;
    }

    private void OnDisable()
    {
        _fadeRoutine = null;
        // A fade-out with the Deactivate end action lands here, so the sprite returns at its
        // original alpha on its next activation; clearing the handle keeps the next fade from
        // stopping a routine that no longer runs.
        alpha = _originalAlpha;
    }

    private void ResetSharedMaterial()
    {
        _renderer.material = _sharedMaterial;
    }

    private void SetInstancedMaterial()
    {
        // With no cached instance this leaves the renderer unchanged, and the caller's following
        // read of material creates the instance.
        if (_instancedMaterial != null)
            _renderer.material = _instancedMaterial;
    }

    #endregion

    #region Fade

    public void FadeInFromTransparent(float duration)
    {
        // Starts from fully transparent whatever the current alpha is, then fades up to the
        // original alpha.
        alpha = 0;
        _endAction = EndAction.None;
        _targetAlpha = _originalAlpha;
        _timeRemaining = duration;

        if (_fadeRoutine != null)
            StopCoroutine(_fadeRoutine);
        _fadeRoutine = StartCoroutine(FadeRoutine());
    }

    public void FadeIn(float duration)
    {
        FadeTo(duration, _originalAlpha);
    }

    public void FadeTo(float duration, float targetAlpha)
    {
        _endAction = EndAction.None;
        _targetAlpha = targetAlpha;
        _timeRemaining = duration;
        // Activated before StartCoroutine because Unity cannot start a coroutine on an inactive
        // GameObject; FadeOut does not do this, so it expects the object to be active.
        gameObject.SetActive(true);

        if (_fadeRoutine != null)
            StopCoroutine(_fadeRoutine);
        _fadeRoutine = StartCoroutine(FadeRoutine());
    }

    public void FadeOut(float duration, EndAction endAction = EndAction.None)
    {
        _targetAlpha = 0;
        _timeRemaining = duration;
        _endAction = endAction;

        if (_fadeRoutine != null)
            StopCoroutine(_fadeRoutine);
        _fadeRoutine = StartCoroutine(FadeRoutine());
    }

    private IEnumerator FadeRoutine()
    {
        // Lerps from the alpha at start toward the target over _timeRemaining seconds of scaled
        // time; from 0 to 1 over 2 s gives 0.25 after 0.5 s. With zero or negative duration the
        // loop is skipped and the target is applied at once.
        var startAlpha = _renderer.color.a;
        var elapsedTime = 0f;

        while (elapsedTime < _timeRemaining)
        {
            alpha = Mathf.Lerp(startAlpha, _targetAlpha, elapsedTime / _timeRemaining);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        alpha = _targetAlpha;
        // The end action runs only after the target alpha is set; Deactivate triggers OnDisable,
        // which resets alpha to the original.
        if (_endAction == EndAction.Destroy)
            Pool.DespawnOrDestroy(gameObject, 0);
        else if (_endAction == EndAction.Deactivate)
            gameObject.SetActive(false);

        _fadeRoutine = null;
    }

    #endregion

    #region Overlay

    public void FlashOverlay(float maxAlpha, float duration, Color color)
    {
        if (_overlayRoutine != null)
            StopCoroutine(_overlayRoutine);
        // This overload takes the peak alpha from maxAlpha and always uses scaled time.
        color.a = maxAlpha;
        _overlayRoutine = StartCoroutine(FlashRoutine(duration, color, false));
    }

    public void FlashOverlay(Color color, float duration, bool unscaledTime = false)
    {
        if (_overlayRoutine != null)
            StopCoroutine(_overlayRoutine);
        _overlayRoutine = StartCoroutine(FlashRoutine(duration, color, unscaledTime));
    }

    private IEnumerator FlashRoutine(float duration, Color color, bool unscaledTime)
    {
        overlay = color;
        // Overlay alpha falls linearly from the color's alpha to zero; with duration 1 and alpha
        // 0.8, after 0.25 s remaining is 0.75 and alpha is 0.6.
        float maxOverlayAlpha = color.a;
        var remaining = duration;
        while (remaining > 0)
        {
            remaining -= unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            overlayAlpha = (remaining / duration) * maxOverlayAlpha;
            yield return null;
        }
        overlayAlpha = 0f;
    }

    public void FadeOverlay(Color color, float duration)
    {
        if (_overlayRoutine != null)
            StopCoroutine(_overlayRoutine);
        _overlayRoutine = StartCoroutine(FadeOverlayRoutine(duration, color));
    }

    private IEnumerator FadeOverlayRoutine(float duration, Color color)
    {
        overlay = color;
        overlayAlpha = 0;
        float finalAlpha = color.a;
        var elapsed = 0f;
        // Ramps overlay alpha up from zero to the color's alpha and leaves it there; alpha 0.6
        // over 2 s reads 0.3 at 1 s.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            overlayAlpha = finalAlpha * elapsed/duration;
            yield return null;
        }
        overlayAlpha = finalAlpha;
    }

    public void BlinkOverlay(Color overlayColor)
    {
        if (_overlayRoutine != null)
            StopCoroutine(_overlayRoutine);
        _overlayRoutine = StartCoroutine(BlinkRoutine(overlayColor));
    }

    private IEnumerator BlinkRoutine(Color overlayColor)
    {
        overlay = overlayColor;
        // Ten on/off cycles of 0.1 s each way, about 2 s in all, ending with the overlay
        // transparent.
        for (var i = 0; i < 10; i++)
        {
            overlayAlpha = overlayColor.a;
            yield return new WaitForSeconds(0.1f);
            overlayAlpha = 0;
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void GlowOverlay(Color overlayColor, float duration)
    {
        if (_overlayRoutine != null)
            StopCoroutine(_overlayRoutine);
        _overlayRoutine = StartCoroutine(GlowRoutine(overlayColor, duration));
    }

    private IEnumerator GlowRoutine(Color overlayColor, float duration)
    {
        overlay = overlayColor;
        float elapsed = 0;
        while (elapsed < duration)
        {
            // Pulses with a 1 s period: the absolute term runs from 0.5 down to 0 at mid-second
            // and back, so alpha swings between a - 0.5 and a. The fade factor stays 1 until the
            // last 2 s, then drops linearly; with duration 5 and elapsed 3.5, fade is 0.75 and
            // alpha at mid-second is 0.75 times a.
            float fade = Mathf.Clamp01((duration - elapsed) / 2f);
            overlayAlpha = (overlayColor.a - Mathf.Abs((elapsed % 1f) - 0.5f)) * fade;
            yield return null;
            elapsed += Time.deltaTime;
        }
        overlayAlpha = 0f;
    }

    #endregion
}
