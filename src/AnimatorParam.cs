/*
 * Animator parameter hashes, computed once and shared so callers don't hash the strings
 * repeatedly.
 */
using UnityEngine;

public static class AnimatorParam {
    public static readonly int ControlScheme = Animator.StringToHash("ControlScheme");
    public static readonly int Action = Animator.StringToHash("Action");
    public static readonly int Reset = Animator.StringToHash("Reset");
    public static readonly int Opened = Animator.StringToHash("Opened");
}
