/*
 * Shows an on-screen touch guide: a crosshair placed under the touch point and four animated
 * arrows, an inner and an outer one on each side. Awake starts with the canvas disabled and the
 * crosshair inactive, and the game-end event hides the canvas again; Show and Hide only toggle the
 * canvas. Callers set the arrow distances with SetDeadzone. Each SetCrosshairPosition call then
 * moves the crosshair and sets each arrow's "In" flag, and FadeCrosshair deactivates the
 * crosshair.
 */
using UnityEngine;

public class TouchHints : MonoBehaviour
{
    private static readonly int APIn = Animator.StringToHash("In");

    public RectTransform crosshair;
    public Animator left;
    public Animator leftRun;
    public Animator right;
    public Animator rightRun;

    RectTransform _rectTransform;
    Canvas _canvas;


    void Awake()
    {   
        _rectTransform = Require.Component<RectTransform>(this);
        _canvas = Require.Component<Canvas>(this);

        crosshair.gameObject.SetActive(false);
        _canvas.enabled = false;

        Game.OnGameEnd += HandleOnGameEnd;
    }


    void OnDestroy()
    {
        Game.OnGameEnd -= HandleOnGameEnd;
    }


    void HandleOnGameEnd()
    {
        Hide();
    }


    public void Show()
    {
        _canvas.enabled = true;
    }


    public void Hide()
    {
        _canvas.enabled = false;
    }


    public void SetDeadzone(float innerPixels, float outerPixels)
    {
        // Pixel distances are divided by the canvas scale factor so they match on screen at any
        // scaling: with a factor of 2, 100 pixels become a local x of 50.
        innerPixels /= _canvas.scaleFactor;
        outerPixels /= _canvas.scaleFactor;

        SetLocalX(right.transform, innerPixels);
        SetLocalX(left.transform, -innerPixels);
        SetLocalX(rightRun.transform, outerPixels);
        SetLocalX(leftRun.transform, -outerPixels);
    }


    void SetLocalX(Transform transform, float x)
    {
        var position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }


    public void SetCrosshairPosition(Vector2 screenPosition, int direction, bool gallop)
    {
        crosshair.gameObject.SetActive(true);

        Vector2 canvasPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _rectTransform, 
            screenPosition, 
            _canvas.worldCamera, 
            out canvasPosition
        );

        crosshair.localPosition = canvasPosition;
        // Direction -1 sets only the left arrows and 1 only the right ones, and a run arrow also
        // needs gallop. Any other direction clears all four.
        left.SetBool(APIn, direction == -1);
        leftRun.SetBool(APIn, direction == -1 && gallop);
        right.SetBool(APIn, direction == 1);
        rightRun.SetBool(APIn, direction == 1 && gallop);
    }


    public void FadeCrosshair()
    {
        crosshair.gameObject.SetActive(false);
    }
}
