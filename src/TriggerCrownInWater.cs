/*
 * When a Crown-tagged collider enters this trigger, the Droppable on it or its parents is dropped
 * into water.
 */
using UnityEngine;


public class TriggerCrownInWater : MonoBehaviour 
{
	void OnTriggerEnter2D(Collider2D other) 
	{
		if (other.CompareTag("Crown"))
		{
			other.GetComponentInParent<Droppable>().DropInWater();
		}
	}

}
