using UnityEngine;

/// <summary>
/// Marks an enum flags field to draw in the inspector as a row of toggle buttons, one per flag.
/// </summary>
public class EnumFlagButtonsAttribute : PropertyAttribute {}
