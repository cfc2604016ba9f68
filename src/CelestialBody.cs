/*
 * Moves a sprite along an ellipse according to the director's time of day, and retints it and each
 * child glow sprite every frame.
 */
using UnityEngine;

public class CelestialBody : MonoBehaviour {

	public Vector2 orbitScale;
	public Vector2 orbitCenter;
	[TimeOfDay]
	public float risesAt;
	[TimeOfDay]
	public float setsAt;
	public BlenderColorReference tintColor;
	public BlenderColorReference glowColor;

	private System.Collections.Generic.List<SpriteRenderer> _glowRenderers;
	private SpriteRenderer _renderer;
	
	void Awake()
	{
		_glowRenderers = new System.Collections.Generic.List<SpriteRenderer>();
		foreach (Transform child in transform){
			_glowRenderers.Add(Require.Component<SpriteRenderer>(child));
		}
		_renderer = Require.Component<SpriteRenderer>(this);
	}

	void Update()
	{
		float currentTime = Managers.director.currentTime;
		float angle;

		// CircularInterval returns 0 to 1 inside (left, right) and 1 to 2 outside it. So the angle
		// sweeps 0 to π along the upper arc between rise and set, and π to 2π below. For example,
		// rise 6, set 18 and time 0 give (0+24-18)%24/(6+24-18) + 1 = 1.5, which is the lowest
		// point.
		if (risesAt < setsAt){
			angle = Mathf.PI * CircularInterval(currentTime, risesAt, setsAt, 24);
		}
		else{
			// When the body rises later than it sets, the interval is taken from set to rise and
			// shifted by π. That span then falls below the center, and the rest of the day falls
			// above it.
			angle = Mathf.PI * (1f + CircularInterval(currentTime, setsAt, risesAt, 24));
		}
		
		transform.localPosition = new Vector3(-Mathf.Cos(angle) * orbitScale.x + orbitCenter.x, Mathf.Sin(angle) * orbitScale.y + orbitCenter.y, transform.localPosition.z);

		_renderer.color = tintColor.GetValue();

		foreach (SpriteRenderer glowRenderer in _glowRenderers){
			glowRenderer.color = glowColor.GetValue();
		}
	}

	static private float CircularInterval(float t, float left, float right, float divisor){
		if (left < t && t < right){
			return (t - left)/(right - left);
		}
		return (((t + divisor - right) % divisor)/(left + divisor - right)) + 1f;
	}

	private static float Modulo(float a, float b){
		return a - b * Mathf.Floor(a/b);
	}
}
