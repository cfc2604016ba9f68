/*
 * Defines the data model of a save file. PersistentData is the root: it holds the format version,
 * one ObjectData per saved object and a player preview. ObjectData captures an object's place in
 * the hierarchy, prefab path, ID, transform and the JSON of each IPersistent component.
 * LoadQueueItem pairs one component's saved data with the object it must be applied to.
 * PersistentObjectLink stores a reference to another saved object as its ID string and resolves it
 * back through Managers.saves.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PersistentData
{
    /// <summary>
    /// Set by the save manager to its Version constant when saving.
    /// </summary>
    public int version;
    public List<ObjectData> objects;
    public PlayerPreview playerPreview;

    public PersistentData()
    {
        objects = new List<ObjectData>();
    }
}

[System.Serializable]
public class ObjectData
{
    /// <summary>
    /// The object must have a parent transform. The search starts there, so the object's own
    /// Persistent is skipped and only the nearest saved ancestor is found.
    /// </summary>
    public ObjectData(Persistent persistent)
    {
        var parentPersist = persistent.transform.parent.GetComponentInParent<Persistent>();
        if (parentPersist != null)
        {
            this.parentObject = new PersistentObjectLink(parentPersist);
            // The path runs from that ancestor down to the object's parent. For Level/Town/Shop
            // with no saved ancestor, GetPath yields "Level/Town/", which splits into three parts,
            // so createOrder is 3.
            this.hierarchyPath = GetPath(persistent.transform, parentPersist.transform);
            // Creation order is path depth below the scene root, so parents sort first at any
            // nesting; objects with no saved ancestor use -1 and come before all others.
            this.createOrder = GetPath(persistent.transform).Split('/').Length;
        }
        else
        {
            // Absolute path of the parent chain from the scene root, ending in "/".
            this.hierarchyPath = GetPath(persistent.transform);
            this.createOrder = -1;
        }
        this.name = persistent.name;
        this.prefabPath = persistent.path;
        this.uniqueID = Managers.saves.GetID(persistent);
        this.mode = persistent.mode;
        this.linkOrder = persistent.linkOrder;

        this.localPosition = persistent.transform.localPosition;
        this.localScale = persistent.transform.localScale;

        {
            // The dictionary keeps the live data objects, but JsonUtility does not serialize
            // Dictionary fields. Only componentData2, which holds JSON text with a type name,
            // reaches the file.
            this.componentData = new Dictionary<string, object>();
            this.componentData2 = new List<ComponentData>();
            // Each IPersistent component is keyed by its short type name. Two components of the
            // same type on one object make Dictionary.Add throw.
            foreach (var component in persistent.GetComponents<IPersistent>())
            {
                var componentName = component.GetType().Name;
                var componentData = component.RetrieveData();
                var dataJSON = JsonUtility.ToJson(componentData);
                var dataType = componentData.GetType().Name;
                this.componentData.Add(componentName, componentData);
                this.componentData2.Add(new ComponentData(componentName, dataType, dataJSON));
            }
        }
    }

    /// <summary>
    /// Builds the names of the ancestors strictly between root and transform, each followed by "/",
    /// and leaves out the transform's own name. For Shop/Deco/Sign with root Shop, the result is
    /// "Deco/".
    /// </summary>
    static string GetPath(Transform transform, Transform root = null)
    {
        if (transform.parent == root)
            return string.Empty;
        return GetPath(transform.parent, root) + transform.parent.name + "/";
    }

    public string name;
    public PersistentObjectLink parentObject;
    public string hierarchyPath;
    public string prefabPath;
    public string uniqueID;
    public PersistMode mode;
    public int createOrder;
    public int linkOrder;
    public SerializableVector3 localPosition;
    public SerializableVector3 localScale;
    public Dictionary<string, object> componentData;
    /// <summary>
    /// The list actually read when loading; each entry's type name is resolved again with
    /// Type.GetType.
    /// </summary>
    public List<ComponentData> componentData2;

    [System.Serializable]
    public class ComponentData
    {
        public ComponentData(string name, string type, string data)
        {
            this.name = name;
            this.type = type;
            this.data = data;
        }
        public string name;
        public string type;
        public string data;
    }
}

/// <summary>
/// The load order is copied from the owning object's linkOrder, so components from different
/// objects can be applied in a global linkOrder sequence.
/// </summary>
class LoadQueueItem
{
    public LoadQueueItem(ObjectData.ComponentData componentData, Persistent persistent, int loadOrder)
    {
        this.componentData = componentData;
        this.persistent = persistent;
        this.loadOrder = loadOrder;
    }
    public ObjectData.ComponentData componentData;
    public Persistent persistent;
    public int loadOrder;
}

/// <summary>
/// A null object gives a null ID. Otherwise the ID comes from Managers.saves.GetID, which assigns
/// it on first use during a save.
/// </summary>
[System.Serializable]
public struct PersistentObjectLink
{
    public PersistentObjectLink(GameObject linkedObject)
    {
        if (linkedObject != null)
        {
            var persist = linkedObject.GetComponent<Persistent>();
            this.linkedObjectID = Managers.saves.GetID(persist);
        }
        else
        {
            this.linkedObjectID = null;
        }
    }

    public PersistentObjectLink(Component linkedObject)
    {
        if (linkedObject != null)
        {
            var persist = linkedObject.GetComponent<Persistent>();
            this.linkedObjectID = Managers.saves.GetID(persist);
        }
        else
        {
            this.linkedObjectID = null;
        }
    }

    public string linkedObjectID;

    /// <summary>
    /// A null or empty ID yields null. Otherwise the ID is resolved through the save manager's
    /// index, which exists only while a save or a load is running.
    /// </summary>
    public T GetComponent<T>() where T : Component
    {
        if (string.IsNullOrEmpty(linkedObjectID))
            return null;
        var gameObject = Managers.saves.GetGameObject(linkedObjectID);
        return gameObject.GetComponent<T>();
    }

    public GameObject Get()
    {
        if (string.IsNullOrEmpty(linkedObjectID))
            return null;
        return Managers.saves.GetGameObject(linkedObjectID);
    }

    public bool IsNotNull()
    {
        return !string.IsNullOrEmpty(linkedObjectID);
    }
}
