/*
 * Sells one catapult at a time. Pay spawns it beside the workshop on its side, and CanPay stays
 * false until the catapult setter clears the reference.
 */
using UnityEngine;

public class PayableWorkshop : Payable
{
    public Catapult catapult { set { _catapult = value; } }
    
    public Catapult catapultPrefab;
    public Side side;
    private Catapult _catapult;
    
    public override bool CanPay()
    {
        return base.CanPay() && _catapult == null;
    }
    
    public override void Pay()
    {
        // For example, a side value of -1 puts it 1.2 units left, and the x scale below mirrors
        // it.
        float offset = (int) side * 1.2f;
        _catapult = Instantiate(catapultPrefab);
        _catapult.side = side;
        _catapult.transform.parent = transform.parent.parent;
        _catapult.transform.position = new Vector3(transform.position.x + offset, 1f, _catapult.GetComponent<FixedTransform>().z);
        _catapult.transform.localScale = new Vector3((float)side, 1f, 1f);
    }
}
