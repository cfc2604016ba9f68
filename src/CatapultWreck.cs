/*
 * Plays the wreck sound, then kicks the rear wheel with (-x-scale, 0.3)*2, which is (-2, 0.6) when
 * facing 1. Each sprite is removed after 3 to 9 whole seconds, and the object itself after 12.
 */
using UnityEngine;

public class CatapultWreck : MonoBehaviour {

	public Rigidbody2D rearWheel;
	public AudioEmitter wreckedSound;

	void Start () {
		wreckedSound.Play(transform.position);
		rearWheel.AddForce(new Vector2(-transform.localScale.x, 0.3f)*2f, ForceMode2D.Impulse);

		//destroy all SpriteRenderer(s) after a random delay
		SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer spriteRenderer in spriteRenderers) {
			Destroy(spriteRenderer.gameObject, UnityEngine.Random.Range(3,10));
		}

		Destroy(gameObject, 12f);
	}
}
