/*
 * Plays an ambient loop from Start and fades it when disabled. CreatedByTeleporter stops the
 * instance being persisted, destroys it after destroyDelay seconds, and if it is upgraded first
 * links the new teleporter to the entrance.
 */
using UnityEngine;

public class TeleporterRift : MonoBehaviour {
  public AudioEmitter ambientLoop;
  private AudioEmitter _ambientLoopEmitter;

  private PayableTeleporter _entrance;

  public float destroyDelay = 30f;

  private void Start() {
    _ambientLoopEmitter = ambientLoop.Play(transform.position);
  }

  public void CreatedByTeleporter(PayableTeleporter entrance) {
    _entrance = entrance;
    GetComponent<Persistent>().DontPersistInstance();
    GetComponent<PayableUpgrade>().OnPayableUpgraded += HandleOnUpgraded;
    Destroy(gameObject, destroyDelay);
  }

  private void HandleOnUpgraded(GameObject teleporter) {
    teleporter.GetComponent<PayableTeleporter>().Link(_entrance);
  }

  private void OnDisable() {
    if (_ambientLoopEmitter != null) {
      _ambientLoopEmitter.FadeOut(0.8f);
    }
  }
}
