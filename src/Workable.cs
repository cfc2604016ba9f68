/*
 * Base class for anything workers can be assigned to. It counts the workers currently engaged and
 * turns that into how many more are needed. Subclasses override the virtual settings and implement
 * WorkAvailable and OnWorkFinish. A worker calls StartWork, then FinishWork or CancelWork, and
 * each call keeps the count in step.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Workable : MonoBehaviour
{
    public enum AdjustZ
    {
        None,
        Behind,
    }

    /// <summary>
    /// Being a set, it counts a worker only once even if StartWork is called again before the
    /// worker is removed.
    /// </summary>
    protected HashSet<Worker> _currentWorkers = new HashSet<Worker>();

    public virtual int GetMaxWorkers() { return 2; }
    public virtual Worker.WorkAnimation GetWorkAnimation() { return Worker.WorkAnimation.Hammer; }
    public virtual float GetMinWorkTime() { return 0f; }
    public virtual bool GetCanFlee() { return true; }
    public virtual int GetWorkPriority() { return 0; }
    public virtual bool GetFixedWorkPosition() { return false; }
    public virtual AdjustZ GetAdjustZ() { return AdjustZ.None; }
    public virtual float GetWorkOffset(Worker worker) { return 0f; }
    public virtual float GetWorkHeight() { return 0.875f; }

    public abstract bool WorkAvailable();
    public abstract bool OnWorkFinish(Worker worker);

    /// <summary>
    /// Returns 0 when there is no work, whatever the worker count. Otherwise it returns free slots,
    /// so two maximum workers with one engaged gives 1.
    /// </summary>
    public int WorkersNeeded()
    {
        if (!WorkAvailable())
        {
            return 0;
        }

        return GetMaxWorkers() - _currentWorkers.Count;
    }

    public void StartWork(Worker worker)
    {
        _currentWorkers.Add(worker);
    }

    /// <summary>
    /// The worker is removed before OnWorkFinish runs. The returned bool tells the worker whether
    /// to keep working.
    /// </summary>
    public bool FinishWork(Worker worker)
    {
        _currentWorkers.Remove(worker);
        return OnWorkFinish(worker);
    }

    public void CancelWork(Worker worker)
    {
        _currentWorkers.Remove(worker);
    }
}
