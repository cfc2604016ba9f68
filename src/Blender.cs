/*
 * Blends a stack of weighted BlenderState layers into one working state every frame and copies
 * that state's ambient colour into RenderSettings. Init builds the working state and seeds the
 * stack. Each Update, Blend steps every fader, drops the faders flagged for removal, adds any
 * queued addState, then lerps the working state toward each layer in stack order. Saving and
 * loading rebuild the stack through AddState.
 */
using System.Collections.Generic;
using UnityEngine;

public class Blender : Manager, IPersistent {
    /// <summary>
    /// Later entries are blended after earlier ones, so they win where both enable a parameter.
    /// </summary>
    public List<BlenderStateFader> stack;

    /// <summary>
    /// Queued layer: Blend adds it once, with addStateTime as the fade duration, then clears it.
    /// </summary>
    public BlenderState addState;
    public float addStateTime = 1f;

    public BlenderState[] initialStack;
    public BlenderState state;

    #region internal

    public override void Init() {
        state = ScriptableObject.CreateInstance<BlenderState>();

        // Enabled everywhere because a parameter only blends when both sides have it enabled.
        state.SetAllParamsEnabled(true);

        state.name = "Current State";

        stack = new List<BlenderStateFader>();

        foreach (var initialState in initialStack) {
            AddState(initialState);
        }

        Blend();
    }

    // blend every frame
    private void Update() {
        Blend();

        RenderSettings.ambientSkyColor = state.ambientColor.value;
    }

    private void OnDisable() {
        Destroy(state);
    }

    public void Blend() {
        for (var i = 0; i < stack.Count; i++) {
            // Finished faders are nulled in place and swept after the loop, so indices stay valid
            // while iterating.
            if (stack[i] != null) {
                stack[i].Step();

                if (stack[i].removeNow) {
                    stack[i] = null;
                }
            }
        }

        stack.RemoveAll(item => item == null);

        if (addState != null) {
            AddState(addState, addStateTime);

            addState = null;
        }

        // The working state is never reset, so each frame starts from the last result. Weight 1
        // snaps an enabled parameter to the layer; weight 0.5 moves it halfway again every frame.
        foreach (var fader in stack) {
            state.BlendTo(fader.state, fader.weight);
        }
    }

    public BlenderStateFader AddState(BlenderState state
                                    , float duration = 0f
                                    , float startWeight = 0f
                                    , float targetWeight = 1f
    ) {
        var matchIndex = -1;

        // Layers with category None never match and are always appended.
        if (state.category != BlenderState.Category.None) {
            matchIndex = stack.FindLastIndex(f => f.state.category == state.category);
        }

        BlenderStateFader fader;

        if (matchIndex == -1) {
            fader = new BlenderStateFader(state, startWeight, duration, targetWeight);

            stack.Add(fader);
        }
        else {
            var otherFader = stack[matchIndex];

            if (otherFader.state == state) {
                fader = otherFader;

                fader.TweenTo(targetWeight, duration);
            }
            else {
                fader = new BlenderStateFader(state, startWeight, duration, targetWeight);

                // The old layer holds for the new layer's fade time, fades to 0 over 3 seconds and
                // is then removed. With duration 2 it is gone after 5 seconds. The new layer goes
                // right after it so it blends later.
                otherFader.TweenTo(0f, 3f, duration, true);

                stack.Insert(matchIndex + 1, fader);
            }
        }

        return fader;
    }

    public BlenderStateFader FindState(BlenderState state) {
        return stack.FindLast(f => f.state == state);
    }

    #endregion

    #region save/load

    object IPersistent.RetrieveData() {
        var data = new BlenderData();

        data.states = new BlenderStateFaderData[stack.Count];

        for (var i = 0; i < stack.Count; i++) {
            data.states[i] = stack[i].GetData();
        }

        return data;
    }

    void IPersistent.ApplyData(object data) {
        var savedData = data as BlenderData;

        stack = new List<BlenderStateFader>();

        foreach (var stateData in savedData.states) {
            // The saved weight becomes the start weight and the remaining fade time becomes the
            // duration, so a fade in progress resumes.
            var fader =
                AddState(Managers.holder.GetBlenderState(stateData.name), stateData.durationRemaining, stateData.weight,
                         stateData.targetWeight);

            if (stateData.timeToLive > 0f) {
                fader.Remove(stateData.timeToLive);
            }
        }
    }

    #endregion
}
