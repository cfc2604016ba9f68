/*
 * A payable cabin that, when paid, spawns one hermit beside it and can't be paid again while the
 * hermit is away. Whether the hermit is home is saved and restored.
 */
using System;
using UnityEngine;

/**
 * Cabin, a payable from which a hermit exits
 */
[Serializable]
public class CabinData
{
    public bool hermitIsHome;
}

public class Cabin : Payable, IPersistent
{
    // Prefabs
    [Header("Cabin")]
    public Hermit hermitPrefab;

    // Privates
    private bool _hermitIsHome;

    public override void Awake()
    {
        base.Awake();
        _hermitIsHome = true;
    }

    public override bool CanPay()
    {
        // Payment is refused once the hermit has left, so a single Pay normally spawns only one
        // hermit.
        return base.CanPay() && _hermitIsHome;
    }

    public override void Pay ()
    {
        // Instantiate new unit
        Hermit hermit = Instantiate(hermitPrefab);
        hermit.transform.SetParent(transform.parent);
        // The hermit appears 0.875 units up and 0.875 units toward the cabin's facing side,
        // slightly in front in z.
        hermit.transform.position = transform.position +
                                    new Vector3(0.875f * transform.localScale.x, 0.875f, - 0.001f);
        _hermitIsHome = false;
    }

    object IPersistent.RetrieveData()
    {
        return new CabinData
        {
            hermitIsHome = _hermitIsHome
        };
    }

    void IPersistent.ApplyData(object data)
    {
        CabinData state = data as CabinData;
        _hermitIsHome = state.hermitIsHome;
    }
}
