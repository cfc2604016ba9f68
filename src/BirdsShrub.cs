/*
 * Keeps up to maxBirds birds perched on a shrub and scatters them when a moving player or a
 * fleeing deer comes near. A coroutine scans every scanInterval seconds and counts down
 * _timeToSpawn to replace scattered birds one at a time. Each scatter delays respawning by three
 * spawn intervals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class BirdsShrub : MonoBehaviour
{
	public Bird birdPrefab;
	public float spawnInterval = 30f;
	public float scanInterval = 0.2f;
	public int maxBirds = 6;
    
    public AudioEmitter scatterSound;
    
	Scanner _threatScanner;
	List<Bird> _birds;
	float _timeToSpawn;
    
    void Awake()
    {
		_birds = new List<Bird>();
		_threatScanner = new Scanner(transform, LayerMask.GetMask("Player", "Wildlife"), 5f, 2f, 1f);
    }

    void Start()
    {
		for (int i = 0; i < maxBirds; i++)
		{
			SpawnBird();
		}
    }
    
    void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }
    
    void OnDisable()
    {
        // Birds scatter on disable only during play.
        if (Managers.game.state == Game.State.Playing)
        {
            ScatterBirds();
        }
    }

	IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(scanInterval);

			var threat = _threatScanner.GetAny();
			if (threat != null)
			{
				var player = threat.GetComponent<Player>();
				if (player != null)
				{
					if (player.isMoving)
					{
						ScatterBirds();
					}
				}
				else
				{
					var deer = threat.GetComponent<Deer>();
					if (deer != null && deer.isRunningAway)
					{
						ScatterBirds();
					}
				}
			}

			if (_birds.Count < maxBirds)
            {
				// The countdown runs only while birds are missing. Example: after a scatter the
				// timer is 90 with steps of 0.2, so the first bird returns after about 90 s and
				// each later one after 30 s.
				_timeToSpawn -= scanInterval;
                if (_timeToSpawn <= 0f)
                {
					SpawnBird();
					_timeToSpawn = spawnInterval;
                }
            }
        }
    }
    
	void SpawnBird()
	{
		var bird = Pool.Spawn<Bird>(birdPrefab);
		// Birds are parented to the shrub's parent rather than to the shrub itself.
		bird.transform.SetParent(transform.parent);
		_birds.Add(bird);

		var pos = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(1.1f, 1.5f));
		bird.transform.position = transform.position + pos;
	}

	void ScatterBirds()
	{
		if (_birds.Count > 0)
		{
            scatterSound.Play(transform.position, -1);

			foreach (var bird in _birds)
			{
			    // Entries that became null are skipped.
			    if (bird != null)
			    {
				    bird.Fly();
			    }
			}
			// The list is cleared, and each flown bird returns itself to the pool.
			_birds.Clear();
		}
		// The respawn delay is set even when there were no birds to scatter.
		_timeToSpawn = spawnInterval * 3f;
	}
}
