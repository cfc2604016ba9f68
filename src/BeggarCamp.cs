/*
 * Keeps the number of beggars at a camp near maxBeggars. A coroutine checks every 5 s. When short,
 * it spawns one beggar after spawnInterval. When over the limit, it despawns one nearby beggar
 * after hungerInterval. Beggars also join and leave through AddBeggar and RemoveBeggar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeggarCamp : MonoBehaviour
{
	public int maxBeggars = 2;
    public float spawnInterval = 120f;
    public float hungerInterval = 10f;

	List<Beggar> _beggars;
    
    void Awake()
    {
		_beggars = new List<Beggar>();
    }
    
    void Start()
    {
        Managers.kingdom.AddBeggarCamp(this);
        
        StartCoroutine(SlowUpdate());
    }

	IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(5f);

			if (_beggars.Count < maxBeggars)
			{
                yield return new WaitForSeconds(spawnInterval);
                // The count is checked again after the long wait, because beggars may have joined
                // or left in the meantime.
                if (_beggars.Count < maxBeggars)
			    {
				    SpawnBeggar();
                }
			}
            else if (_beggars.Count > maxBeggars)
            {
                // one beggar goes away
                yield return new WaitForSeconds(hungerInterval);

                var closeBeggars = new List<Beggar>();
                foreach (var beggar in _beggars)
                {
                    // Only beggars within 5 units of the camp count. Example: with the camp at
                    // x=10, a beggar at 12 counts and one at 16 doesn't. Beggars far from the camp
                    // therefore never trigger a despawn.
                    if (Mathf.Abs(beggar.transform.position.x - transform.position.x) < 5f)
                    {
                        closeBeggars.Add(beggar);
                    }
                }

                if (closeBeggars.Count > maxBeggars)
                {
    				var beggar = closeBeggars[0];
                    // The beggar is removed before it is despawned. The Beggar's own OnDisable
                    // also calls RemoveBeggar, and a second List.Remove does nothing.
                    _beggars.Remove(beggar);
                    Pool.Despawn(beggar.gameObject);
                }
            }
        }
	}

    void SpawnBeggar()
    {
		var beggar = Pool.Spawn<Character>(Managers.holder.beggarPrefab).GetComponent<Beggar>();
		beggar.transform.parent = transform.parent;
		float scale = transform.localScale.x;
		// The x offset follows the camp's scale, so a mirrored camp spawns on its other side.
		// Example: scale 1 gives +1 in x and +0.875 in y.
		beggar.transform.position = transform.position + new Vector3(scale, 0.875f);
			
		beggar.camp = this;
		_beggars.Add(beggar);
    }

    public void AddBeggar(Beggar beggar)
    {
        _beggars.Add(beggar);
    }

    public void RemoveBeggar(Beggar beggar)
    {
		_beggars.Remove(beggar);
    }

    void OnDestroy()
    {
        Managers.kingdom.RemoveBeggarCamp(this);
    }
}
