/*
 * Runs an integer-keyed finite state machine whose states either call a function or start a
 * coroutine on the owner MonoBehaviour. Each Update first enters a state queued by the constructor
 * or GoToState; otherwise it tests transitions from any state, then transitions from the current
 * state, and takes the first one whose condition holds. If none fires and no state coroutine is
 * running, the state's nextState, if set, is entered. Entering any state stops the running state
 * coroutine, while uninterruptable states and non-interrupting transitions hold off changes as
 * long as a coroutine runs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class StateMachine
{
	private class State {
		public StateFunction function;
		public StateCoroutine coroutine;
		public int? nextState;
		public bool interruptable;
		
		public State(StateFunction function, StateCoroutine coroutine, int? nextState = null, bool interruptable = true) {
			this.function = function;
			this.coroutine = coroutine;
			this.nextState = nextState;
			this.interruptable = interruptable;
		}
	}
	
	private class Transition {
		public Condition condition;
		public int toState;
		public bool canInterrupt;
		
		public Transition(Condition condition, int toState, bool interruptsCoroutine) {
			this.condition = condition;
			this.toState = toState;
			this.canInterrupt = interruptsCoroutine;
		}
	}
	
	/// <summary>
	/// Wraps a state coroutine so it can be stopped without a handle from StartCoroutine: after
	/// Stop, the flag ends the loop at the next resume, before the inner enumerator yields again.
	/// Yielding the inner Current passes waits such as WaitForSeconds through to Unity.
	/// </summary>
	private class WrappedCoroutine {
		private IEnumerator _coroutine;
		private bool _shouldContinue;
		
		public WrappedCoroutine() {
		}
		
		public IEnumerator Start(StateCoroutine coroutine) {
			_shouldContinue = true;
			_coroutine = coroutine();
			while(_shouldContinue && _coroutine.MoveNext()) {
				if(_shouldContinue) {
					yield return _coroutine.Current;
				}
			}
			_coroutine = null;
		}
		
		public bool IsRunning() {
			// False once the inner coroutine finishes or a stopped wrapper next resumes.
			return _coroutine != null;
		}
		
		public void Stop() {
			_shouldContinue = false;
		}
	}

	
	public int current;
	private State _currentState;
	private MonoBehaviour _owner;
	private bool _verbose;
	
	private WrappedCoroutine _currentCoroutine;
	private int _queuedState;
	private bool _executeQueuedState;
	
	private Dictionary<int, State> _states;
	private Dictionary<int, List<Transition>> _transitions;
	private List<Transition> _transitionsFromAnyState;
	
	public StateMachine(int startState, MonoBehaviour owner = null, bool verbose = false) {
		this._queuedState = startState;
		// The start state is only queued; the first Update enters it and tests no transitions on
		// that frame.
		this._executeQueuedState = true;
		this._owner = owner;
		this._verbose = verbose;
		this._states = new Dictionary<int, State>();
		this._transitions = new Dictionary<int, List<Transition>>();
		this._transitionsFromAnyState = new List<Transition>();
	}
	
	public void AddState(int state, StateFunction actionFunction = null, StateCoroutine actionCoroutine = null, 
	             		int? nextState = null, bool interruptable = true) {
		if(_states.ContainsKey(state)) {
			throw new Exception("State already added.");
		}
		if(actionFunction != null && actionCoroutine != null) {
			throw new Exception("A state can have either a function or a coroutine, not both.");
		}
		if(!interruptable && actionCoroutine == null) {
			throw new Exception("Only states that run a coroutine can be uninterruptable");
		}
		if(_states.ContainsKey(state)) {
			throw new Exception("State already added");
		}
		if(actionCoroutine != null && _owner == null) {
			throw new Exception("Pass an owner (MonoBehaviour) in FSM Constructor to use Coroutines");
		}
		// Transitions added for this state before it was registered are kept.
		if(!_transitions.ContainsKey(state)) {
			_transitions[state] = new List<Transition>();
		}
		_states[state] = new State(actionFunction, actionCoroutine, nextState, interruptable);
	}
	
	public void AddTransition(int? fromState, Condition condition, int toState, bool canInterrupt = true) {
		if(!fromState.HasValue) {
			_transitionsFromAnyState.Add(new Transition(condition, toState, canInterrupt));
		} else {
			if(!_transitions.ContainsKey(fromState.Value)) {
				_transitions[fromState.Value] = new List<Transition>();	
			}
			_transitions[fromState.Value].Add(new Transition(condition, toState, canInterrupt));
		}
	}
	
	// Call when done executing behavior
	// Causes Update() to check transitions
	public void GoToState(int state) {
		_queuedState = state;
		_executeQueuedState = true;
	}
		
	public void Update() {
		if(_executeQueuedState) {
			if(_verbose) {
				Debug.LogFormat(_owner, "{0}: {1} --> {2} (manual)", _owner, current, _queuedState);
			}
			// A queued state is entered even if it is already current, and transitions are not
			// tested on that frame.
			ExecuteStateActions(_queuedState);
			_executeQueuedState = false;
			return;
		}
		
		bool isExecutingCoroutine = _currentCoroutine != null && _currentCoroutine.IsRunning();
		bool hasTransitioned = CheckTransitions(isExecutingCoroutine);
		
		// Did not found any transitions
		// If we aren't executing a coroutine, try using the configured nextState
		if(!hasTransitioned && !isExecutingCoroutine) {
			var nextState = _currentState.nextState;
			if(nextState != null) {
				if(_verbose) {
					Debug.LogFormat(_owner, "{0}: {1} --> {2} (nextState)", _owner, current, _currentState.nextState);
				}
				// For a function state this fires on the next Update with no matching transition;
				// for a coroutine state, only after the coroutine has finished.
				ExecuteStateActions((int)_currentState.nextState);
			}
		}
	}
	
	public void StopCurrentStateCoroutine() {
		if(_currentCoroutine != null && _currentCoroutine.IsRunning()) {
			_currentCoroutine.Stop();
			_currentCoroutine = null;
		}
	}
	
	private bool CheckTransitions(bool insideCoroutine) {
		// Do not do anything if we are in an uninterruptable state
		if(insideCoroutine && !_currentState.interruptable) {
			return false;
		}
		
		// Look for transitions from any state
		for(int i = 0; i < _transitionsFromAnyState.Count; i++) {
			Transition t = _transitionsFromAnyState[i];
			if(insideCoroutine && !t.canInterrupt) {
				continue;
			}
			// Any-state transitions are skipped when already in the target state; the
			// current-state transitions below have no such check.
			if(current != t.toState && t.condition()) {
				if(_verbose) {
					Debug.LogFormat(_owner, "{0}: {3} --> {1} because {2}", _owner, t.toState, t.condition, current);
				}
				ExecuteStateActions(t.toState);
				return true;
			}
		}

		// Look for transitions from current state
		List<Transition> transitions = _transitions[current];
		for(int i = 0; i < transitions.Count; i++) {
			Transition t = transitions[i];
			if(!t.canInterrupt && insideCoroutine) {
				continue;
			}
			if(t.condition()) {
				if(_verbose) {
					Debug.LogFormat(_owner, "{0}: {3} --> {1} because {2}", _owner, t.toState, t.condition, current);
				}
				ExecuteStateActions(t.toState);
				return true;
			}
		}
		return false;
	}
	
	private void ExecuteStateActions(int state) {
		// Corotuine will be stopped immediately if running
		if(_currentCoroutine != null && _currentCoroutine.IsRunning()) {
			_currentCoroutine.Stop();
			_currentCoroutine = null;
		}
		current = state;
		// The dictionary indexer throws KeyNotFoundException for a state never passed to AddState.
		_currentState = _states[state];
		if(_currentState.function != null) {
			_currentState.function();
		}
		else if(_currentState.coroutine != null) {
			// A fresh wrapper on each entry, so re-entering a state restarts its coroutine from
			// the top.
			_currentCoroutine = new WrappedCoroutine();
			_owner.StartCoroutine(_currentCoroutine.Start(_currentState.coroutine));
		}
	}
	
	/// <summary>
	/// Delegate types for transition conditions and state actions.
	/// </summary>
	public delegate bool Condition();
	public delegate IEnumerator StateCoroutine();
	public delegate void StateFunction();
}
