using System;
using UnityEngine;

/// <summary>
/// Picks the whole-number zoom (screen pixels per render pixel) and the render size that follows
/// from it and the screen size, and raises OnScreenSizeChanged when either changes. Not a Manager:
/// Managers only finds it. The zoom chosen in the menu is kept in the preferences.
/// </summary>
public class ScreenManager : MonoBehaviour {

	public const string PPZoom = "Zoom";
	public const int PixelsPerUnit = 32;

	public static event Action OnScreenSizeChanged;

	[Tooltip("Render rows the largest zoom still shows")]
	public int minRenderHeight = 180;
	[Tooltip("Render rows the smallest zoom may show")]
	public int maxRenderHeight = 360;
	[Tooltip("Render rows the zoom aims for until one is chosen")]
	public int preferredRenderHeight = 270;

	int _zoom = 1;
	/// <summary>
	/// The zoom asked for, kept when the screen size changes; 0 until one is chosen.
	/// </summary>
	int _chosenZoom;
	int _screenWidth = -1;
	int _screenHeight = -1;
	/// <summary>
	/// False during Awake, when listeners may not be ready; MainCamera reads the size in Start.
	/// </summary>
	bool _awake;

	public int minZoom { get; private set; }
	public int maxZoom { get; private set; }
	public int renderWidth { get; private set; }
	public int renderHeight { get; private set; }

	/// <summary>
	/// Clamped to minZoom..maxZoom; setting it stores it in the preferences.
	/// </summary>
	public int zoom {
		get { return _zoom; }
		set {
			int chosen = Mathf.Clamp(value, minZoom, maxZoom);
			// Stored first: a first use of the preferences loads them and reapplies the stored
			// zoom, which this assignment then replaces.
			PrefsStore.SetInt(PPZoom, chosen);
			_chosenZoom = chosen;
			MeasureAndNotify();
		}
	}

	/// <summary>
	/// World units across the render.
	/// </summary>
	public float horizontalUnitsShown {
		get { return renderWidth / (float)PixelsPerUnit; }
	}

	void Awake() {
		Measure();
		PrefsStore.CallWhenPrefsLoaded(() => {
			int stored = PrefsStore.GetInt(PPZoom, 0);
			if (stored > 0 && this != null) {
				_chosenZoom = stored;
				if (_awake) {
					MeasureAndNotify();
				} else {
					Measure();
				}
			}
		});
		_awake = true;
	}

	void Update() {
		if (Screen.width != _screenWidth || Screen.height != _screenHeight) {
			MeasureAndNotify();
		}
	}

	public void SetFullScreen(bool fullScreen) {
		Screen.fullScreen = fullScreen;
	}

	/// <summary>
	/// A screen position in pixels of the render, which is drawn scaled by zoom and centred on
	/// the screen.
	/// </summary>
	public Vector2 ScreenToCameraPosition(Vector2 screenPos) {
		return new Vector2(
			(screenPos.x - _screenWidth * 0.5f) / _zoom + renderWidth * 0.5f,
			(screenPos.y - _screenHeight * 0.5f) / _zoom + renderHeight * 0.5f);
	}

	void MeasureAndNotify() {
		if (Measure() && OnScreenSizeChanged != null) {
			OnScreenSizeChanged();
		}
	}

	/// <summary>
	/// Works out the zoom range, the zoom and the render size; true when the zoom or the render
	/// size changed.
	/// </summary>
	bool Measure() {
		_screenWidth = Screen.width;
		_screenHeight = Screen.height;
		int height = Mathf.Max(1, _screenHeight);
		int width = Mathf.Max(1, _screenWidth);

		maxZoom = Mathf.Max(1, height / Mathf.Max(1, minRenderHeight));
		minZoom = Mathf.Clamp(Mathf.CeilToInt(height / (float)Mathf.Max(1, maxRenderHeight)), 1, maxZoom);
		int wanted = _chosenZoom > 0 ? _chosenZoom : Mathf.RoundToInt(height / (float)Mathf.Max(1, preferredRenderHeight));
		int newZoom = Mathf.Clamp(wanted, minZoom, maxZoom);
		int newWidth = Mathf.CeilToInt(width / (float)newZoom);
		int newHeight = Mathf.CeilToInt(height / (float)newZoom);

		bool changed = newZoom != _zoom || newWidth != renderWidth || newHeight != renderHeight;
		_zoom = newZoom;
		renderWidth = newWidth;
		renderHeight = newHeight;
		return changed;
	}
}
