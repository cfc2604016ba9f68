using System.Collections;
using UnityEngine;

/// <summary>
/// The dropped crown. Whoever takes it runs MoveToHead on itself: the crown stops being a loose
/// droppable, floats up and over to the head and is attached there.
/// </summary>
public class Crown : MonoBehaviour
{
	public float floatDuration = 1f;
	public float floatHeight = 0.5f;


	/// <summary>
	/// The target point is offset in the head's local space and is followed while the head moves.
	/// With despawnOnArrival the crown object goes away once it arrives, for a head that shows a
	/// crown sprite of its own; otherwise it stays on the head as a child.
	/// </summary>
	public IEnumerator MoveToHead(GameObject head, Vector3 offset, bool despawnOnArrival = false)
	{
		var droppable = GetComponent<Droppable>();
		if (droppable != null)
		{
			droppable.fake = true;
			droppable.pickedUp = true;
		}

		Vector3 start = transform.position;
		float elapsed = 0f;
		while (elapsed < floatDuration)
		{
			yield return null;
			elapsed += Time.deltaTime;

			float t = Mathf.Clamp01(elapsed / floatDuration);
			// Eases in and out, and rises in an arc that peaks halfway.
			float eased = t * t * (3f - 2f * t);
			Vector3 target = head.transform.TransformPoint(offset);
			Vector3 position = Vector3.Lerp(start, target, eased);
			position.y += floatHeight * Mathf.Sin(t * Mathf.PI);
			transform.position = position;
		}

		transform.SetParent(head.transform);
		transform.localPosition = offset;
		transform.localRotation = Quaternion.identity;

		if (despawnOnArrival)
		{
			Pool.DespawnOrDestroy(gameObject);
		}
	}
}
