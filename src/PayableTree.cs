using UnityEngine;

/// <summary>
/// Lets the player mark a tree for chopping once it is unmarked and near the forest edge.
/// </summary>
public class PayableTree : Payable
{
    public AudioEmitter chopAcknowledgedSound;
    
    private WorkableTree _workable;
    private ForestItem _forestItem;
    
    public override void Awake()
    {
        base.Awake();
        _workable = Require.Component<WorkableTree>(this);
        _forestItem = Require.Component<ForestItem>(this);
    }
    
    public override bool CanPay()
    {
        if (!base.CanPay())
            return false;

        // Make sure it's not already marked.
        // Only allow marking tree if it's close enough to forest's edge
        return !_workable.IsMarked() && _forestItem.DistanceFromForestEdge() < 4f;
    }

    public override void Pay()
    {
        Deselect();
        _workable.MarkForChopping();
        chopAcknowledgedSound.Play(transform.position, -1);
    }
}
