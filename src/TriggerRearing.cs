using UnityEngine;


public class TriggerRearing : MonoBehaviour 
{
	public Side blockDirection;


	public void OnTriggerStay2D(Collider2D other)
	{
		// The collider may sit on a child of the player, so the parent is checked too when there
		// is one.
		var player = other.GetComponent<Player>() 
			?? (other.transform.parent != null ? other.transform.parent.GetComponent<Player>() : null);
		
		if (player != null)
		{
			var colliderDirection = (int) blockDirection;
			// The player rears only when facing the blocked side; the zone's own scale flips the
			// side, so one setup works when mirrored.
			if (colliderDirection * player.transform.localScale.x * transform.lossyScale.x > 0f)
			{
				player.Rear();
			}
		}
	}

}
