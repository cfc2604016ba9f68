/*
 * Lets a left or right arrow button be fired by the horizontal input axis while it or its paired
 * partner is selected, and keeps the partner's animator state in step. Update polls player 0's
 * horizontal axis, and Press clicks the button, plays the Pressed trigger and returns to
 * Highlighted after 0.1 seconds. The select, deselect and pointer-exit handlers drive the
 * partner's triggers, so each key's `other` must point at its partner.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using Rewired;

public class HorizontalArrowKey : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerExitHandler
{
    public enum Direction
    {
        Left,
        Right,
    }
    public Direction direction;

    /// <summary>
    /// Must be assigned: Update and every event handler dereference it.
    /// </summary>
    public HorizontalArrowKey other;

    private bool _selected;

    private static readonly int APNormal = Animator.StringToHash("Normal");
    private static readonly int APDisabled = Animator.StringToHash("Disabled");
    private static readonly int APHighlighted = Animator.StringToHash("Highlighted");
    private static readonly int APPressed = Animator.StringToHash("Pressed");

    private Rewired.Player _rewired;

    private Animator _animator;

    private Button _button;

    private void Awake()
    {
        _button = Require.Component<Button>(this);
        _rewired = ReInput.players.GetPlayer(0);
        _animator = Require.Component<Animator>(this);
    }

    private void Update()
    {
        // When either key of the pair is selected, both keys listen, so each arrow direction fires
        // its own button regardless of which one holds selection.
        if (_selected || other._selected)
        {
            // The horizontal axis negative means left and positive means right.
            if (direction == Direction.Left && _rewired.GetNegativeButtonDown(RewiredAxis.Horizontal))
            {
                StartCoroutine(Press());
            }
            else if (direction == Direction.Right && _rewired.GetButtonDown(RewiredAxis.Horizontal))
            {
                StartCoroutine(Press());
            }
        }
    }

    private IEnumerator Press()
    {
        _button.onClick.Invoke();
        // Queued Normal or Highlighted triggers are reset first so they cannot override the
        // Pressed state.
        _animator.ResetTrigger(APNormal);
        _animator.ResetTrigger(APHighlighted);
        _animator.SetTrigger(APPressed);
        float elapsed = 0;
        while (elapsed < 0.1f)
        {
            // Unscaled time lets the 0.1 second press animation finish even when Time.timeScale is
            // 0, such as in a paused menu.
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }
        _animator.SetTrigger(APHighlighted);
    }

    public void OnSelect(BaseEventData eventData)
    {
        _selected = true;
        // Selecting one key highlights its partner too; resetting a pending Normal trigger stops
        // it from immediately undoing that highlight.
        other._animator.ResetTrigger(APNormal);
        other._animator.SetTrigger(APHighlighted);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        _selected = false;
        // The partner falls back to Disabled instead of Normal when its button is not
        // interactable.
        if (other._button.interactable)
        {
            other._animator.SetTrigger(APNormal);
        }
        else
        {
            other._animator.SetTrigger(APDisabled);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // When the pointer leaves this key but its partner is still selected, the key is set back
        // to Highlighted so the pair keeps looking selected.
        if (other._selected)
        {
            _animator.ResetTrigger(APNormal);
            _animator.SetTrigger(APHighlighted);
        }
    }
}
