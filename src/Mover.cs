using UnityEngine;

/// <summary>
/// Really Basic Character Controller
/// Used to move a player, enemy, gunner, etc
///
/// Dependencies:
///    - When setting goal objects, make sure to set the correct OffsetMode
///
/// Attach this to a gameobject
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class Mover : MonoBehaviour {

	public static bool DebugDisableMovement = false;

	//     setting this too high will cause tunneling
	//     use a zero value if tunneling can occur with only maximum speed
	public float maxAccelerationPerFrame;

	public enum OffsetMode {
		Distance,
		Formation
	}

	/// <summary>
	/// Goals within this distance count as reached, which ends movingToGoal.
	/// </summary>
	private const float PositionEpsilon = 0.0625f;
	private const float RubberBandDist = 0.75f;

	private enum GoalMode {
		Off,
		Position,
		Object
	}

	private float _moveSpeed;				// cached movement speed
	private float _multiplier;
	private float _multiplierTimeout;
	private float _pauseTimeout;

	private float _goalPosition;
	private GameObject _goalObject;
	private float _goalSpeed;
	private GoalMode _goalMode;
	private float _goalOffset;
	private OffsetMode _goalOffsetMode;

	private Rigidbody2D _rigidbody;
	private Animator _animator;

    private int APSpeed = Animator.StringToHash("Speed"); // animator parameter

    public bool movingToGoal { get; private set; }

	/* lifecycle methods */

	void Awake() {
		_rigidbody = Require.Component<Rigidbody2D>(this);
		_animator = GetComponent<Animator>();
	}

	// Needed for platform deactivations
	public void SetAnimator(Animator animator) {
		_animator = animator;
	}

	/* update methods */

	void FixedUpdate() {
		// update movement multiplier
		if(_pauseTimeout > 0) {
			// Time.deltaTime inside FixedUpdate gives the fixed timestep, so timeouts count in
			// seconds.
			_pauseTimeout -= Time.deltaTime;
		}

		if(_multiplierTimeout > 0) {
			_multiplierTimeout -= Time.deltaTime;
		} else {
			// An expired multiplier resets to 1 on every step.
			_multiplier = 1;
		}

		// update state
		Vector2 velocity = _rigidbody.velocity;
		float speed = Mathf.Abs(velocity.x);

        if (_animator != null)
        { 
		  _animator.SetFloat(APSpeed, speed);
        }

		// movement is suspended until the pause timeout elapses
		if(_pauseTimeout <= 0) {

			// update movement goals
			if(_goalMode == GoalMode.Object) {
				if(_goalObject == null || !_goalObject.activeInHierarchy) {
					_goalMode = GoalMode.Off;
					movingToGoal = false;
				} else {
					_goalPosition = _goalObject.transform.position.x;
					if(_goalOffsetMode == OffsetMode.Formation) {
						// Formation offset follows the goal's facing, so followers stay behind a
						// flipped leader.
						_goalPosition += _goalOffset * _goalObject.transform.localScale.x;
					} else if(_goalOffsetMode == OffsetMode.Distance) {
						// Distance mode targets the nearest point within offset of the goal, so a
						// mover already in range stands still.
						_goalPosition = Mathf.Clamp(
							transform.position.x,
							_goalPosition - _goalOffset,
							_goalPosition + _goalOffset);
					}
				}
			}

			// change speed if not already at goal
			if(_goalMode != GoalMode.Off) {
				// very close to goal, stop it!
				float dist = Mathf.Abs(transform.position.x - _goalPosition);
				if(dist > PositionEpsilon) {

					// move left or right
					int dir = (_goalPosition - transform.position.x) > 0 ? 1 : -1;
					// Slows near the goal: full speed at 0.75 units or more, down to 40% at the
					// epsilon; e.g. at 0.375 units, 70%.
					_moveSpeed = Mathf.Lerp(0.4f * _goalSpeed,_goalSpeed,dist / RubberBandDist);

					// reposition rig
					transform.localScale = new Vector3(dir,1,1);

				}
				else {
					_moveSpeed = 0;
					movingToGoal = false;
				}
			}

			// set speed if faster than current
			float newSpeed = _moveSpeed * _multiplier * transform.localScale.x;
			// Only raises speed in the direction of travel; slowing down is left to physics, so a
			// zero speed never brakes.
			if(((newSpeed > 0 && newSpeed > velocity.x)
			        || (newSpeed < 0 && newSpeed < velocity.x))) {

				if(!DebugDisableMovement) {
	                if (maxAccelerationPerFrame <= 0) {
	                    velocity.x = newSpeed;
	                } else if (newSpeed > 0) {
	                    // Acceleration is capped per physics step; too high a cap can tunnel
	                    // through colliders.
	                    velocity.x = Mathf.Min(newSpeed,velocity.x + maxAccelerationPerFrame);
	                } else {
	                    velocity.x = Mathf.Max(newSpeed,velocity.x - maxAccelerationPerFrame);
	                }

					_rigidbody.velocity = velocity;
				}

			}
		}
	}

	/* signal methods */

	public void SetDirection(int direction) {
		transform.localScale = new Vector3(direction,1,1);
	}

	public void SetSpeed(float moveSpeed) {
		_goalMode = GoalMode.Off;
		movingToGoal = false;
		_moveSpeed = moveSpeed;
	}

	public void SetSpeed(float moveSpeed,int direction) {
		transform.localScale = new Vector3(direction,1,1);
		SetSpeed(moveSpeed);
	}

	public void SetGoal(float goal,float speed) {
		_goalMode = GoalMode.Position;
		_goalPosition = goal;
		_goalSpeed = speed;
		_goalObject = null;
		movingToGoal = true;
	}

	public void SetGoal(GameObject goal,float speed,
	                    float offset = 0,OffsetMode offsetMode = OffsetMode.Distance) {
		_goalMode = GoalMode.Object;
		_goalObject = goal;
		_goalSpeed = speed;
		_goalOffset = offset;
		_goalOffsetMode = offsetMode;
		movingToGoal = true;
	}

	public void Stop() {
		SetSpeed(0);
	}

    public void Jump(Vector2 velocity) {
        // Velocity x is given relative to facing and flipped by the current scale sign.
        velocity.x *= transform.localScale.x;
        _rigidbody.velocity = velocity;
    }

	public void Jump(Vector2 force,int direction) {
		transform.localScale = new Vector3(direction,1,1);
		Jump(force);
	}

    public void SetSpeedMultiplier(float multiplier, float timeout) {
		_multiplier = multiplier;
		_multiplierTimeout = timeout;
    }

	public void Pause(float timeout) {
		// only allow increasing timeout
		_pauseTimeout = Mathf.Max(_pauseTimeout,timeout);
	}

	public void UnPause() {
		_pauseTimeout = 0;
	}

}
