using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Feeds amplitude, period and unscaled time to the text shader so the wobble keeps moving while
/// the game is paused.
/// </summary>
public class FontWobble : MonoBehaviour
{
	public float amplitude = -0.03125f;
	public float period = 1;

	// Private variables
	Material _material;

	void Awake()
	{
		// Text.material may be shared, so every text using it would wobble together.
		_material = GetComponent<Text>().material;
	}

	void Update()
	{
		_material.SetVector("_FontParams", new Vector4(amplitude, period, Time.unscaledTime));
	}

	// Because shader values might get reset each frame
	void OnEnable()
	{
		_material.SetVector("_FontParams", new Vector4(amplitude, period, Time.unscaledTime));
	}
}
