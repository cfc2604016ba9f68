/*
 * Plays pooled copies of AudioEmitter prefabs, keyed by prefab, under one shared parent. Clean
 * must run before Play, since it creates the pool map, finds the listener and drops destroyed
 * emitters. Play limits each prefab by retrigger time and range, then reuses an idle copy or adds
 * one.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public static class AudioPool {
  private class EmitterData {
    /// <summary>
    /// Starts at zero, so with minRetriggerTime 0.5 a play at Time.time 0.2 is refused (0 + 0.5
    /// &gt; 0.2).
    /// </summary>
    public float lastPlayed = 0;
    public List<AudioEmitter> pool = new List<AudioEmitter>();
  }

  private static Dictionary<AudioEmitter, EmitterData> _pools;
  private static Transform _listenerTransform;
  private static Transform _audioParent;

  public static void Clean() {
    if (_audioParent == null) {
      _audioParent = new GameObject("Audio Parent").transform;
      _audioParent.SetParent(Managers.world.gameLayer);
    }
    if (_listenerTransform == null) {
      _listenerTransform = Camera.main.GetComponentInChildren<AudioListener>().transform;
    }
    if (_pools == null) {
      _pools = new Dictionary<AudioEmitter, EmitterData>();
    }
    foreach (var kvp in _pools) {
      var pool = kvp.Value.pool;
      for (var i = pool.Count - 1; i >= 0; i--) {
        // Destroyed emitters compare equal to null through Unity's overloaded equality, so they
        // are removed here; walking backward keeps indices valid after RemoveAt.
        if (pool[i] == null) {
          pool.RemoveAt(i);
        }
      }
    }
  }

  public static AudioEmitter PlayOnListener(AudioEmitter prefab, int clipIndex = -1) {
    return Play(prefab, _listenerTransform.position, clipIndex);
  }

  public static AudioEmitter Play(AudioEmitter prefab, Vector3 position, int clipIndex = -1) {
    EmitterData data;
    _pools.TryGetValue(prefab, out data);
    if (data == null) {
      _pools[prefab] = data = new EmitterData();
    }
    var currentTime = Time.time;
    // Too soon!
    if (data.lastPlayed + prefab.minRetriggerTime > currentTime) {
      return null;
    }
    if (prefab.playInRangeOnly) {
      var distToPlayer = (position - _listenerTransform.position).magnitude;
      var maxDistance = prefab.GetComponent<AudioSource>().maxDistance;
      // Too far away!
      if (distToPlayer > maxDistance) {
        return null;
      }
    }
    AudioEmitter emitter = null;
    // There is no break, so the last idle emitter in the list is the one reused.
    for (int i = 0; i < data.pool.Count; i++) {
      if (!data.pool[i].isPlaying) {
        emitter = data.pool[i];
      }
    }
    // When every copy is busy and the pool already holds maxSimultaneous, the call returns null.
    if (emitter == null && data.pool.Count < prefab.maxSimultaneous) {
      data.pool.Add(emitter = Object.Instantiate(prefab));
    }
    if (emitter != null) {
      data.lastPlayed = currentTime;
      emitter.gameObject.SetActive(true);
      emitter.transform.SetParent(_audioParent);
      emitter.transform.position = position;
      emitter.ResetAndPlay(prefab, clipIndex);
    }
    return emitter;
  }
}
