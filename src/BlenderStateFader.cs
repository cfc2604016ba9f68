/*
 * Tracks one BlenderState layer's blend weight as it fades, with a plain data class that saves and
 * restores that progress. TweenTo sets up a linear fade with an optional delay. Step advances it
 * by Time.deltaTime and counts down a time-to-live; when that runs out, removeNow tells Blender to
 * drop the fader.
 */
using System;

using UnityEngine;

/* this class is solely concerned with working with a blender state as it fades in and out
 */
[Serializable]
public class BlenderStateFaderData {
    public string name;
    public float weight;
    public float targetWeight;
    public float durationRemaining;
    public float timeToLive;
}

public class BlenderStateFader {
    // the actual state
    public BlenderState state;

    public float weight = 1f;

    #region tween-fields

    float _tweenStartWeight;
    float _tweenTargetWeight;
    float _tweenDuration;
    float _tweenDelay;
    float _elapsedTime;
    bool _animating;

    /// <summary>
    /// Positive values count down in Step toward removal; zero or -1 means no removal is pending.
    /// </summary>
    float _timeToLive;
    #endregion

    public BlenderStateFader(BlenderState state
                           , float weight
                           , float duration = 0f
                           , float targetWeight = 1f
    ) {
        this.state = state;
        this.weight = weight;

        // With no positive duration the weight jumps straight to targetWeight, and the passed
        // start weight is discarded.
        if (duration > 0f) {
            TweenTo(targetWeight, duration);
        }
        else {
            this.weight = targetWeight;
        }
    }

    public bool removeNow { get; private set; }

    public void TweenTo(float targetWeight, float duration, float delay = 0f, bool removeAfter = false) {
        if (duration > 0f || delay > 0f) {
            _tweenStartWeight = weight;
            _tweenTargetWeight = targetWeight;
            _tweenDuration = duration;
            _tweenDelay = delay;
            _animating = true;
            _elapsedTime = 0f;
            removeNow = false;

            if (removeAfter) {
                // Removal time covers delay plus fade, e.g. delay 2 and duration 3 give 5 seconds.
                // Without removeAfter, -1 cancels any earlier countdown.
                _timeToLive = duration + delay;
            }
            else {
                _timeToLive = -1f;
            }
        }
        else {
            weight = targetWeight;
            _animating = false;
        }
    }

    public void Step() {
        if (_animating) {
            _elapsedTime += Time.deltaTime;

            // The weight holds during the delay; afterwards timing runs from 0 to 1, e.g. delay 1,
            // duration 2 and elapsed 2 give timing 0.5.
            if (_elapsedTime > _tweenDelay) {
                var timing = (_elapsedTime - _tweenDelay) / _tweenDuration;

                weight = Mathf.Lerp(_tweenStartWeight, _tweenTargetWeight, timing);

                // Once past the end, the weight is set exactly to the target and the tween stops.
                if (_elapsedTime > (_tweenDelay + _tweenDuration)) {
                    weight = _tweenTargetWeight;
                    _animating = false;
                }
            }
        }

        if (!removeNow && _timeToLive > 0f) {
            _timeToLive -= Time.deltaTime;

            if (_timeToLive <= 0f) {
                removeNow = true;
            }
        }
    }

    /// <summary>
    /// Zero or less flags removal for Blender's next pass. A positive time replaces any running
    /// countdown.
    /// </summary>
    public void Remove(float timeToLive) {
        if (timeToLive <= 0f) {
            removeNow = true;
        }
        else {
            _timeToLive = timeToLive;

            removeNow = false;
        }
    }

    public BlenderStateFaderData GetData() {
        var data = new BlenderStateFaderData();

        data.name = state.name;
        data.weight = weight;
        data.timeToLive = _timeToLive;

        if (_animating) {
            data.targetWeight = _tweenTargetWeight;
            // Any unspent delay is folded into the remaining time, so after a reload the fade
            // starts at once but runs longer. For example, delay 2, duration 3 and elapsed 1 give
            // 4.
            data.durationRemaining = _tweenDelay + _tweenDuration - _elapsedTime;
        }
        else {
            data.targetWeight = weight;
            data.durationRemaining = 0f;
        }

        return data;
    }
}
