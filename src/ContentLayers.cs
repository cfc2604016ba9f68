/*
 * Lists seven content layers, numbered from zero in declaration order.
 */
using UnityEngine;

public enum ContentLayers {
	BackgroundFarLayer,
	BackgroundNearLayer,
	GameLayer,
	ForegroundFarLayer,
	ForegroundNearLayer,
	BackdropFarLayer,
	BackdropNearLayer
}
