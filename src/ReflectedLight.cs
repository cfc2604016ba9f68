/*
 * Keeps a sprite 0.25 above the top of the Water renderer and fades it by ambient brightness once
 * a second. Grayscale 0.3 gives alpha factor 1, 0.4 gives 0.5, and 0.5 or more gives 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReflectedLight : MonoBehaviour
{
	SpriteRenderer _renderer;
	float _initialAlpha;
	float _waterFlipAxis;


	void Awake()
	{
		// A Water object with a Renderer must exist when this wakes.
		_waterFlipAxis = FindObjectOfType<Water>().GetComponent<Renderer>().bounds.max.y;

		_renderer = Require.Component<SpriteRenderer>(this);
		_initialAlpha = _renderer.color.a;
	}


	void OnEnable()
	{
		// Started from OnEnable because disabling stops coroutines.
		StartCoroutine(SlowUpdate());
	}


	IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return null;

			var pos = transform.position;
			pos.y = _waterFlipAxis + 0.25f;
			transform.position = pos;

			var color = _renderer.color;
			color.a = _initialAlpha * Mathf.Clamp01(2.5f - 5f * Managers.blender.state.ambientColor.value.grayscale);
			_renderer.color = color;

			yield return new WaitForSeconds(1.0f);
		}
	}
}
