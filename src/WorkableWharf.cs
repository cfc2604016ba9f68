/*
 * Adapts a Wharf to the Workable interface by forwarding work checks and finishes to it, spreads
 * workers twice as wide as the base offset, and allows three of them.
 */
using UnityEngine;

public class WorkableWharf : Workable
{
    Wharf _wharf;

    void Awake()
    {
        _wharf = Require.Component<Wharf>(this);
    }

    public override bool OnWorkFinish(Worker worker)
    {
        return _wharf.OnWorkFinish(worker);
    }

    public override bool WorkAvailable()
    {
        return _wharf.WorkAvailable();
    }

    public override float GetWorkOffset(Worker worker)
    {
        // The offset lies in [-1, 1), so workers are spread across [-2, 2) around the wharf.
        return worker.workPositionOffset * 2f;
    }

    public override int GetMaxWorkers()
    {
        return 3;
    }
}
