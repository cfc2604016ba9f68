using UnityEngine;

public class Cloner
{
	public static GameObject Clone (GameObject original)
	{
		// Behave like Instantiate() and clone original's hiearchy
		return MonoBehaviour.Instantiate<GameObject>(original);
	}

	public static T Clone<T>(T component) where T : Component
	{
		return Clone(component.gameObject).GetComponent<T>();
	}
}
