/*
 * Spawns one merchant, polling every frame until the tutorial is completed and a castle is built.
 * It places the merchant at the spawner's x and registers itself as the merchant's spawner. The
 * saved hasSpawned flag blocks a second spawn, as long as ApplyData runs before Start checks it.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class MerchantSpawnerData {
	public bool hasSpawned;
}

public class MerchantSpawner : MonoBehaviour, IPersistent {

	public Merchant merchantPrefab;

	private bool _hasSpawned;
	private Merchant _merchant;

	private void Start() {
		if(!_hasSpawned) {
			StartCoroutine(SpawnMerchant());
		}
	}

	private IEnumerator SpawnMerchant() {
		while(!Managers.tutorial.isCompleted || !Managers.kingdom.castleBuilt) {
			yield return null;
		}

		_hasSpawned = true;
		_merchant = Instantiate<Merchant>(merchantPrefab);
		_merchant.transform.parent = transform.parent;
		_merchant.transform.position = new Vector3(transform.position.x,0.875f,merchantPrefab.transform.position.z);
		_merchant.SetSpawner(this);
	}

	#region IPersistent implementations
	object IPersistent.RetrieveData() {
		return new MerchantSpawnerData() {
			hasSpawned = _hasSpawned
		};
	}

	void IPersistent.ApplyData(object data) {
		MerchantSpawnerData spawnerData = data as MerchantSpawnerData;
		_hasSpawned = spawnerData.hasSpawned;
	}
	#endregion

}
