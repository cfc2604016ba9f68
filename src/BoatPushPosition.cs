/*
 * A single-worker push spot on the boat. It becomes work once the boat hands itself over in
 * SetBoat and offers work only while the boat is Pushing. The boat counts it as pushing while any
 * worker is assigned.
 */
using UnityEngine;

public class BoatPushPosition : Workable {
    Boat _boat;

    public bool beingPushed {
        get { return _currentWorkers.Count > 0; }
    }

    public void SetBoat(Boat boat) {
        _boat = boat;

        Managers.kingdom.AddWork(this);
    }

    public override int GetMaxWorkers() {
        return 1;
    }

    public override bool WorkAvailable() {
        return _boat.state == Boat.State.Pushing;
    }

    public override bool GetFixedWorkPosition() {
        return true;
    }

    public override float GetWorkOffset(Worker worker) {
        return -0.15625f;
    }

    public override Worker.WorkAnimation GetWorkAnimation() {
        return Worker.WorkAnimation.Push;
    }

    /// <summary>
    /// Once the boat waits at the beach, the spot leaves the work list and the worker is released.
    /// </summary>
    public override bool OnWorkFinish(Worker worker) {
        // just keep going
        if (_boat.state == Boat.State.WaitingForPlayer) {
            Managers.kingdom.RemoveWork(this);

            return false;
        }

        return true;
    }

    public override float GetMinWorkTime() {
        return 2f;
    }

}
