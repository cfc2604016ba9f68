/*
 * Marker attribute with no members; TimeBasedAudio puts it on its start and end time fields.
 */
using UnityEngine;

public class TimeOfDayAttribute : PropertyAttribute {}
