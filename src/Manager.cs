/*
 * Base for scene managers that Managers initialises and notifies on level load.
 */
using UnityEngine;

public abstract class Manager : MonoBehaviour {

	public abstract void Init();
		
	public virtual void OnLevelLoaded() {

	}

}
