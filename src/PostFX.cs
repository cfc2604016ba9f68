/*
 * Each frame copies the blender's current additive colour into the _AddColor property of this
 * renderer's own material instance.
 */
using UnityEngine;

public class PostFX : MonoBehaviour
{
	static int SPAddColor;

	Renderer _renderer;
	Material _material;


	void Awake()
	{
		SPAddColor = Shader.PropertyToID("_AddColor");

		_renderer = Require.Component<Renderer>(this);
		_material = _renderer.material;
	}


	void Update()
	{
		_material.SetColor(SPAddColor, Managers.blender.state.additiveColor.value);
	}
}
