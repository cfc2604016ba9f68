using System.Collections.Generic;
using UnityEngine;

public class CloudController : MonoBehaviour
{
	public Cloud cloudPrefab;
	// Range of where we can spawn clouds, effective distance from beginning of first on those axes
	public float depth;
	public float width;
	public float windMultiplier = 1;

	public int maxClouds;
	public BlenderFloatReference density;

	public Color fixedBaseColor;
	public BlenderColorReference baseColor;
	public bool useBlenderBaseColor = true;
	public bool useHighlight;
	public BlenderColorReference highlightColor;

	public AnimationCurve yCurve, scaleCurve, parallaxRatioCurve;

	public static bool DebugDisableClouds;
	public bool canBeDisabledByDebugSwitch;

	private static int SPLightColor;

	private Vector3 _cameraLastPosition;
	private float _appearTimeout;
	private const float AppearCooldown = 0.5f;

	private List<Cloud> _clouds;
	private int _numCloudsAlive, _surplus; // Surplus is fading out while negative means need to create new ones to fill the quota

	public Material material { get; private set; }

	private void Awake ()
	{
		SPLightColor = Shader.PropertyToID("_LightColor");
		_clouds = new List<Cloud>();
		material = new Material(cloudPrefab.GetComponent<Renderer>().sharedMaterial);
	}

	private void Update ()
	{
		// Target count is maxClouds scaled by density, truncated; e.g. 10 * 0.35 gives 3.
		_surplus = _numCloudsAlive - (int)(maxClouds * density.GetValue());
		_appearTimeout -= Time.deltaTime;
		if (DebugDisableClouds && canBeDisabledByDebugSwitch)
			_surplus = _numCloudsAlive;

		// Getting camera motion, used for pseudo-parallax
		Vector3 cameraFrameMotion = transform.localPosition - _cameraLastPosition;
		_cameraLastPosition = transform.localPosition;

		if (useHighlight)
			material.SetColor(SPLightColor, highlightColor.GetValue());

		if (useBlenderBaseColor)
			fixedBaseColor = baseColor.GetValue();

		// Updating clouds and sorting out the ones that have faded out
		_numCloudsAlive = 0;
		for (int i = 0; i < _clouds.Count; i++)
		{
			Cloud cloud = _clouds[i];
			if (cloud.gameObject.activeSelf)
			{
				// First see if we should fade this cloud out, to maintain the proper cloud count
				if (cloud.alive)
				{
					// The shared cooldown allows at most one fade-out, reuse or creation every 0.5
					// seconds.
					if (_appearTimeout < 0 && _surplus > 0)
					{
						_appearTimeout = AppearCooldown;
						cloud.FadeOut();
						_surplus--;
					}
					else
						_numCloudsAlive++;
				}

				// Next, update cloud
				cloud.DoUpdate(fixedBaseColor);

				// Then moving cloud position
				Vector3 pos = cloud.rawLocalPosition;
				// Depth position from 0 to 1 picks parallax, scale and height from the curves.
				float progress = pos.z / depth;
				float parallaxRatio = parallaxRatioCurve.Evaluate(progress);

				pos.x += windMultiplier * Managers.world.Wind() * Time.deltaTime * parallaxRatio * 0.75f;
				// Near clouds, with a larger ratio, shift more against camera motion, which gives
				// the parallax effect.
				pos.x -= parallaxRatio * cameraFrameMotion.x;
				// Wraps across a span of 2 * width so clouds scroll endlessly.
				if (pos.x < -width)
					pos.x += 2 * width;
				else if (pos.x > width)
					pos.x -= 2 * width;

				cloud.rawLocalPosition = pos;

				// Scale
				float scaleFactor = scaleCurve.Evaluate(progress);
				Vector3 scale;
				scale.x = scale.y = scale.z = scaleFactor;
				// Keeps any horizontal mirroring, as SetRandomPosition does.
				if (cloud.transform.localScale.x < 0)
					scale.x = -scaleFactor;
				cloud.transform.localScale = scale;
			}

			// Repurpose faded-out clouds to satisfy quota
			if (!cloud.alive && _appearTimeout < 0 && _surplus < 0)
			{
				_appearTimeout = AppearCooldown;
				// The actual repurposing
				SetRandomPosition(cloud);
				cloud.FadeIn();

				// Adjust counts
				_numCloudsAlive++;
				_surplus++;
			}
		}

		// Create new cloud to satisfy quota
		if (_appearTimeout < 0 && _surplus < 0)
		{
			_appearTimeout = AppearCooldown;
			CreateCloud();
			_surplus++;
		}
	}

	private Cloud CreateCloud ()
	{
		Cloud cloudObject = Instantiate<Cloud>(cloudPrefab);
		cloudObject.transform.parent = transform;

		SetRandomPosition(cloudObject);

		_clouds.Add(cloudObject);

		// All clouds share one material copy, so the highlight colour set in Update reaches every
		// cloud.
		cloudObject.GetComponent<Renderer>().material = material;

		return cloudObject;
	}

	private void SetRandomPosition (Cloud cloud)
	{
		// Random 3D position
		float progress = Random.value;
		Vector3 pos = new Vector3(Random.Range(-width, width), yCurve.Evaluate(progress), depth * progress);
		cloud.rawLocalPosition = Dejiggler.RoundToPixels(pos);

		// Scale
		float scaleFactor = scaleCurve.Evaluate(progress);
		bool mirrored = cloud.transform.localScale.x < 0;
		// Keeps any existing horizontal mirroring when the scale changes.
		cloud.transform.localScale = new Vector3(mirrored ? -scaleFactor : scaleFactor, 1);
	}

	private void OnDrawGizmos ()
	{
		Gizmos.color = new Color(0, 0.2f, 0.9f, 1);
		float bottom = Mathf.Min(yCurve.Evaluate(0), yCurve.Evaluate(1));
		Gizmos.DrawWireCube(transform.position + new Vector3(0, bottom / 2, depth / 2), new Vector3(width, bottom, depth));
	}
}
