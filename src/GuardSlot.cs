using UnityEngine;


/// <summary>
/// A spot an archer can hold; the slot is listed with the kingdom only while it has no archer.
/// </summary>
public class GuardSlot : MonoBehaviour {
    // public
    public bool canMove;


    // properties
    public Archer archer { get; private set; }


    // lifecycle
    void Start() {
        // A slot given an archer before Start is not listed.
        if (archer == null) {
            Managers.kingdom.AddGuardSlot(this);
        }
    }

    void OnDestroy() {
        if (archer != null) {
            // The archer is released before the slot is unregistered.
            archer.ExitGuardSlot();
        }

        Managers.kingdom.RemoveGuardSlot(this);
    }


    // hooks
    public void AssignArcher(Archer archer) {
        this.archer = archer;
        // Taking an archer delists the slot, so it cannot be handed to two archers.
        Managers.kingdom.RemoveGuardSlot(this);
    }

    public void ExitArcher() {
        if (archer != null) {
            archer = null;

            // only add self into guardables if not being destroyed at the moment, otherwise the assert in the AddGuardSlot method will fail
            if (gameObject.activeInHierarchy) {
                Managers.kingdom.AddGuardSlot(this);
            }
        }
    }
}
