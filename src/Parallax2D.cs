using UnityEngine;

/// <summary>
/// Moves a layer by the part of camera motion not covered by ratio: ratio 1 stays fixed on screen,
/// 0 stays fixed in the world.
/// </summary>
public class Parallax2D : Dejiggler {

	//ratio 0.9f, far away / move slow
	//ratio 0.5f, very far / move very slow
	public Vector2 ratio;

	[HideInInspector]
	public Vector3 cameraLastPosition;

	private Transform _maincamTrans;
	private Vector3 _movement;
	private Vector3 _pos;

	private void Start() {
		_maincamTrans = Camera.main.transform;
		cameraLastPosition = _maincamTrans.position;
	}

	private void Update() {
		_movement = _maincamTrans.position - cameraLastPosition;

		_pos = rawLocalPosition;
		// For example ratio 0.9 and a camera step of 2 moves the layer 0.2.
		_pos.x += (1 - ratio.x) * _movement.x;
		_pos.y += (1 - ratio.y) * _movement.y;
		rawLocalPosition = _pos;

		cameraLastPosition = _maincamTrans.position;
	}
}
