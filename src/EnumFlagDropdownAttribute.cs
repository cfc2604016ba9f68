using UnityEngine;

/// <summary>
/// Marks an enum flags field to draw in the inspector as a dropdown of flags.
/// </summary>
public class EnumFlagDropdownAttribute : PropertyAttribute {}
