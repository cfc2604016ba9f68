/*
 * Animates a perched bird that flips and pecks at random intervals. Fly switches it to a drifting
 * flight and returns it to the pool after 5 s.
 */
using UnityEngine;
using System.Collections;

public class Bird : MonoBehaviour
{
	Animator _animator;

	void Awake()
	{
		_animator = Require.Component<Animator>(this);
	}
    
    void OnEnable()
    {
        // Pooled birds come back after flying, so the state is reset to Resting and the peck loop
        // restarts on each enable.
        _state = State.Resting;
        StartCoroutine(SlowUpdate());
    }

	IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(Random.Range(2f, 7f));

			// A flying bird skips pecking, but the loop keeps running.
			if (_state != State.Resting) continue;

			// Negating the x scale turns the bird to face the other way. y and z are forced to 1.
			transform.localScale = new Vector3(transform.localScale.x * -1f, 1f, 1f);
			_animator.SetTrigger("Peck");
		}
	}

    enum State
    {
        Resting,
        Flying
    }
    State _state;
    Vector3 _flightSpeed;

	public void Fly()
	{
        _state = State.Flying;

        // If the animator isn't initialized, the bird still switches to Flying but keeps its
        // previous _flightSpeed.
        if (_animator.isInitialized)
        {
    		_animator.SetBool("Flying", true);

            // The angle lies between 0.2π and 0.8π (36° to 144°), so the bird always flies upward,
            // at a speed of 5 to 6.
            float angle = Random.Range(Mathf.PI*0.2f, Mathf.PI*0.8f);
            _flightSpeed = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(5f, 6f);
            transform.localScale = new Vector3(Mathf.Sign(_flightSpeed.x), 1f, 1f);
        }

		Pool.Despawn(gameObject, 5f);
	}

    void Update()
    {
        if (_state == State.Flying)
        {
            transform.position += _flightSpeed * Time.deltaTime;

            // The 1% damping and the jitter are applied per frame, so they depend on frame rate.
            _flightSpeed *= 0.99f;
            _flightSpeed += new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f));
        }
    }
}
