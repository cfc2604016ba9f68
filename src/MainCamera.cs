/*
 * Moves the camera horizontally toward a target object or a fixed x position. Each frame it sums
 * the target x, a decaying seek offset and a lead offset toward the direction the target faces (or
 * advances a pan instead), rounds the result to whole pixels and adds a separately rounded shake
 * offset. The main and interface cameras render into one point-filtered render texture. After each
 * render, that image is copied through a material into a second buffer that the reflection camera
 * and the water share. Both textures are rebuilt whenever the screen manager reports a size
 * change.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(AudioListener))]
public class MainCamera : MonoBehaviour {

	public delegate void ActiveBoundsChanged(Bounds activeBounds);

	public static event ActiveBoundsChanged OnActiveBoundsChanged;

	public GameObject cameraTarget { get; private set; }

	public AnimationCurve seekSpeedByDistance;

	public AnimationCurve leadOverTime;

	public float maxLeadSpeed;

	[Header("Shake")]
	public bool shakeNow;

	public float shakeDuration;

	public Vector2 shakeStrength;

	public int shakeVibrato;

	public float shakeRandomness;

	[Header("Links")]
	public Camera reflectionCamera;

	public Material alphaFillMaterial;

	public Material screenMaterial;

	float _targetX;

	AudioListener _listener;

	Camera _camera;

	Camera _interfaceCamera;

	RenderTexture _screenTexture;

	RenderTexture _reflectionBuffer;

	Water _water;

	Vector3 _rawPosition;

	Tween _shakeTween;

	Transform _shakeOffset;

	/// <summary>
	/// Size of the bounds passed to OnActiveBoundsChanged, centred on the camera position.
	/// </summary>
	Vector3 _activeBoundsSize = new Vector3(20f, 8f, 1000f);

	/// <summary>
	/// Last seen localScale.x of the target; any change to it restarts the lead curve from time
	/// zero.
	/// </summary>
	float _previousTargetDirection;

	float _leadTime;

	/// <summary>
	/// Distance still to close toward the target. Update shrinks it to zero at a rate read from
	/// seekSpeedByDistance, so a retarget eases in instead of jumping.
	/// </summary>
	float _seekOffset;

	/// <summary>
	/// Current lead toward the target's facing, moved toward the curve value by at most
	/// maxLeadSpeed per second.
	/// </summary>
	float _leadOffset;

	bool _panning;

	float _panTo;

	float _panSpeed;

	public bool lead = true;

	void Awake() {
		_listener = Require.ComponentInChildren<AudioListener>(this);
		_camera = Require.Component<Camera>(this);
		_interfaceCamera = Require.Component<Camera>(Require.UniqueGameObjectWithTag("InterfaceCamera"));
		_water = FindObjectOfType<Water>();
		// Child transform moved by the shake tween, so shaking never touches _rawPosition; Update
		// adds its rounded local position after the base position is rounded.
		_shakeOffset = new GameObject("Shake Offset").transform;
		_shakeOffset.parent = transform;
		_shakeOffset.transform.localPosition = Vector3.zero;

		ScreenManager.OnScreenSizeChanged += HandleOnScreenSizeChanged;
	}

	// Use this for initialization
	void Start() {
		_rawPosition = transform.position;
		if (cameraTarget != null) {
			_rawPosition.x = cameraTarget.transform.position.x;
		}
		transform.position = Dejiggler.RoundToPixels(_rawPosition);

		if (OnActiveBoundsChanged != null) {
			OnActiveBoundsChanged(new Bounds(transform.position, _activeBoundsSize));
		}

		_listener.enabled = true;

		SetRenderSize(Managers.screen.renderWidth, Managers.screen.renderHeight);
	}

	void OnDestroy() {
		ScreenManager.OnScreenSizeChanged -= HandleOnScreenSizeChanged;
	}

	void HandleOnScreenSizeChanged() {
		SetRenderSize(Managers.screen.renderWidth, Managers.screen.renderHeight);
	}

	/// <summary>
	/// Runs after this camera has filled _screenTexture. The blit must come before
	/// reflectionCamera.Render, because the reflection camera renders into the buffer the blit has
	/// just filled.
	/// </summary>
	void OnPostRender() {
		_reflectionBuffer.DiscardContents();
		Graphics.Blit(_screenTexture, _reflectionBuffer, alphaFillMaterial);
		reflectionCamera.Render();
	}

	public void SetRenderSize(int width, int height) {
		Debug.LogFormat(this, "Setting render size to {0}x{1}", width, height);

		// Both textures are always created together, so one null check is enough to release both
		// before they are replaced.
		if (_screenTexture != null) {
			_screenTexture.Release();
			_reflectionBuffer.Release();
		}
		_screenTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
		_screenTexture.filterMode = FilterMode.Point;
		_screenTexture.wrapMode = TextureWrapMode.Clamp;

		_reflectionBuffer = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
		_reflectionBuffer.filterMode = FilterMode.Point;
		_reflectionBuffer.wrapMode = TextureWrapMode.Clamp;

		// Orthographic size is half the visible height in world units; for example a height of 180
		// at 10 pixels per unit gives 9, and all three cameras share it.
		_camera.orthographicSize = (height / Dejiggler.pixelsPerUnit) / 2f;
		_interfaceCamera.orthographicSize = _camera.orthographicSize;
		reflectionCamera.orthographicSize = _camera.orthographicSize;

		_camera.targetTexture = _screenTexture;
		_interfaceCamera.targetTexture = _screenTexture;
		reflectionCamera.targetTexture = _reflectionBuffer;

		screenMaterial.mainTexture = _screenTexture;
		_water.SetReflectionBuffer(_reflectionBuffer);
	}

	// Update is called once per frame
	void Update() {
		// One-shot trigger that can be set from the inspector. It shakes at the camera's own
		// position, which always passes the distance check in Shake.
		if (shakeNow) {
			Shake(transform.position);
			shakeNow = false;
		}

		if (_panning) {
			// The pan ends when the sign of the distance to _panTo flips, meaning this step
			// reached or crossed the goal, and x is then pinned to _panTo. For example, going 0 to
			// 10 at speed 4 with a deltaTime of 1 gives 4, 8, then 12, where the sign flips from
			// -1 to 1 and x is set to 10.
			float beforeSign = Mathf.Sign(_targetX - _panTo);
			_targetX += Time.deltaTime * _panSpeed;
			float afterSign = Mathf.Sign(_targetX - _panTo);
			if (beforeSign != afterSign) {
				_targetX = _panTo;
				_panning = false;
			}
		} else if (cameraTarget != null) {
			_targetX = cameraTarget.transform.position.x;

			if (lead) {
				// A change in localScale.x (the target turning around) restarts lead time;
				// otherwise lead time keeps growing.
				if (cameraTarget.transform.localScale.x != _previousTargetDirection) {
					_leadTime = 0f;
					_previousTargetDirection = cameraTarget.transform.localScale.x;
				} else {
					_leadTime += Time.deltaTime;
				}
				// The curve value is multiplied by the target's scale so the lead points the way
				// it faces, and each frame's step is clamped. For example, a goal of 3 from 0 with
				// maxLeadSpeed 2 and a deltaTime of 0.5 moves the lead by 1.
				float targetLeadAmt = leadOverTime.Evaluate(_leadTime) * cameraTarget.transform.localScale.x;
				float maxLeadSpeedDelta = Time.deltaTime * maxLeadSpeed;
				_leadOffset += Mathf.Clamp(targetLeadAmt - _leadOffset, -maxLeadSpeedDelta, maxLeadSpeedDelta);
			}
		}

		// The clamp lets the offset land exactly on zero instead of overshooting. For example, an
		// offset of 5 where the curve gives 4 with a deltaTime of 0.5 steps by 2 to 3. Resetting
		// _leadTime holds the lead curve at its start while seeking.
		if (_seekOffset != 0f) {
			float seekSpeed = seekSpeedByDistance.Evaluate(Mathf.Abs(_seekOffset)) * Time.deltaTime;
			_seekOffset -= Mathf.Clamp(_seekOffset, -seekSpeed, seekSpeed);
			_leadTime = 0f;
		}

		_rawPosition.x = _targetX + _seekOffset + _leadOffset;

		Vector3 roundedPosition = Dejiggler.RoundToPixels(_rawPosition);
		// The bounds event fires only when the rounded x changes, and the bounds are built around
		// transform.position before this frame's move.
		if (roundedPosition.x != transform.position.x && OnActiveBoundsChanged != null) {
			OnActiveBoundsChanged(new Bounds(transform.position, _activeBoundsSize));
		}
		// The shake offset is rounded on its own so the final position stays on the pixel grid.
		transform.position = roundedPosition + Dejiggler.RoundToPixels(_shakeOffset.localPosition);
	}

	/// <summary>
	/// Without snap, the seek offset starts as the current distance to the target, so the camera
	/// stays put and eases over; a null target or snap zeroes it.
	/// </summary>
	public void SetTarget(GameObject target, bool snap = false, bool useLead = true) {
		cameraTarget = target;
		_panning = false;
		lead = useLead;
		_leadTime = 0f;
		_leadOffset = 0f;

		if (target != null && !snap) {
			_seekOffset = transform.position.x - target.transform.position.x;
		} else {
			_seekOffset = 0f;
		}
	}

	/// <summary>
	/// Follows a fixed x with lead turned off. Snap also moves the transform at once; otherwise the
	/// camera eases from where it stands.
	/// </summary>
	public void SetTarget(float targetX, bool snap = false) {
		cameraTarget = null;
		_panning = false;
		_targetX = targetX;
		lead = false;
		_leadTime = 0f;
		_leadOffset = 0f;
		if (snap) {
			_seekOffset = 0f;
			_rawPosition = transform.position;
			_rawPosition.x = targetX;
			transform.position = Dejiggler.RoundToPixels(_rawPosition);
		} else {
			_seekOffset = transform.position.x - targetX;
		}
	}

	/// <summary>
	/// Offset is relative to the current _targetX, not to the camera's shown position.
	/// </summary>
	public void MoveTargetBy(float offset, bool snap = false) {
		SetTarget(_targetX + offset, snap);
	}

	/// <summary>
	/// Only origins within 6 units of the camera shake it. Any running shake is killed first, so
	/// shakes restart instead of stacking, and the offset returns to zero on completion.
	/// </summary>
	public void Shake(Vector2 origin) {
		if ((origin - (Vector2)transform.position).magnitude < 6f) {
			_shakeTween.Kill();
			_shakeTween = _shakeOffset.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato, shakeRandomness).OnComplete(() => {
				_shakeOffset.transform.localPosition = Vector3.zero;
			});
		}
	}

	/// <summary>
	/// Sets both the target and the raw x to fromPos so the pan starts there; duration must be
	/// non-zero for a finite speed.
	/// </summary>
	public void PanWithDuration(float fromPos, float toPos, float duration) {
		_targetX = _rawPosition.x = fromPos;
		_panning = true;
		_panTo = toPos;
		_panSpeed = (toPos - fromPos) / duration;
	}

	/// <summary>
	/// Speed takes its direction from the sign of the distance remaining from the current _targetX.
	/// </summary>
	public void PanWithSpeed(float toPos, float absSpeed) {
		_panTo = toPos;
		_panning = true;
		_panSpeed = Mathf.Sign(toPos - _targetX) * absSpeed;
	}

	/// <summary>
	/// With no pan running, this starts an open-ended pan toward float.MaxValue or MinValue so it
	/// never ends by crossing. An amt of zero picks MinValue with zero speed. During a pan it only
	/// adjusts the speed.
	/// </summary>
	public void ModifyPanSpeed(float amt) {
		if (!_panning) {
			_panTo = amt > 0f ? float.MaxValue : float.MinValue;
			_panSpeed = amt;
			_panning = true;
		} else {
			_panSpeed += amt;
		}
	}

	/// <summary>
	/// Clearing cameraTarget too makes Update hold at the last _targetX once panning stops.
	/// </summary>
	public void StopPan() {
		cameraTarget = null;
		_panning = false;
	}
}
