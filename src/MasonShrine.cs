using UnityEngine;

public class MasonShrine : MonoBehaviour {

	void Start() {
		// Marks stone buildings as unlocked when this object starts.
		Managers.kingdom.stoneBuildingUnlocked = true;
	}
	
}
