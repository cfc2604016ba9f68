/*
 * Marks an object for saving. ShouldPersist is true only if persistObject and the per-instance
 * flag are both set, and the object is active in the hierarchy or persistInactive is set.
 */
using UnityEngine;

public class Persistent : MonoBehaviour
{
    public bool persistObject = true;
    public bool persistInactive;
    public string path;
    public bool serializeComponents;
    public PersistMode mode;
    public int linkOrder;

    private bool _persistInstance = true;

    public bool ShouldPersist()
    {
        return persistObject && _persistInstance && (gameObject.activeInHierarchy || persistInactive);
    }

    /// <summary>
    /// Each enable sets the instance flag again, so a DontPersistInstance call lasts only until the
    /// next enable.
    /// </summary>
    private void OnEnable()
    {
        _persistInstance = true;
    }

    public void DontPersistInstance()
    {
        _persistInstance = false;
    }

    public void DoPersistInstance()
    {
        _persistInstance = true;
    }
}
