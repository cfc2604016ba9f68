/*
 * Starts the game clock the first time a Player-tagged collider stays in this trigger, then
 * destroys the trigger. The flag stops repeat calls before the destroy takes effect.
 */
using UnityEngine;

public class TriggerGameStart : MonoBehaviour 
{
	bool _triggered;
	
	void OnTriggerStay2D(Collider2D other) 
	{
		if (!_triggered && other.tag == "Player")
		{
			_triggered = true;
			Managers.game.StartTime();
			Destroy(gameObject);
		}
	}

}
