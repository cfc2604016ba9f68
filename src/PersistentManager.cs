/*
 * Saves and restores the scene's persistent objects as JSON. Save walks every Persistent under the
 * Level and the Managers objects, gives each an ID, builds ObjectData for those that should
 * persist and writes the result through Filer to a file named by version and slot.
 * CheckAndReadySave reads such a file into the static readySave, and Load then clears the level,
 * creates or finds the objects parents first and applies the component data in linkOrder. The ID
 * dictionaries exist only during a Save or a LoadObjects call, so links can be resolved only then.
 * Autosaves run when the kingdom becomes safe after day 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class PersistentManager : Manager
{
    public bool autoSave = true;
    public const string AutoSaveSlotName = "AUTO";
    public const int Version = 34;
    /// <summary>
    /// True from the start of a read until its callback finishes; LoadNamedSaveInternal polls it.
    /// </summary>
    public static bool checkingForSave { get; private set; }
    /// <summary>
    /// Parsed save waiting to be applied by Load. It is null when no file exists or parsing failed,
    /// and Load clears it after one use.
    /// </summary>
    public static PersistentData readySave { get; private set; }
    public bool logsEnabled;

    private Level _level;
    /// <summary>
    /// ID to object. Rebuilt in Save and in Load, and set to null after each.
    /// </summary>
    private Dictionary<string, Persistent> _indexedObjects;
    /// <summary>
    /// Reverse map used so that GetID gives the same object the same ID within one save.
    /// </summary>
    private Dictionary<Persistent, string> _objectIDs;
    /// <summary>
    /// Prefabs cached by resource path for the duration of one load.
    /// </summary>
    private Dictionary<string, GameObject> _loadedPrefabs;
    private SpriteFX _saveIcon;
    private bool _isLoading;
    private bool _isSerializing;

    private void Awake()
    {
        _level = GameObject.FindObjectOfType<Level>();
        Managers.kingdom.OnBecameSafe += HandleOnBecameSafe;
    }

    public override void Init()
    {
        _saveIcon = Require.Component<SpriteFX>(Require.UniqueGameObjectWithTag("SaveIcon"));
        _saveIcon.gameObject.SetActive(false);
    }

    private void HandleOnBecameSafe()
    {
        // No autosave happens on day 0.
        if (autoSave && Managers.director.currentDay > 0)
            AutoSave();
    }

    public void AutoSave()
    {
        Debug.LogFormat("Autosaving");
        StartCoroutine(AutoSaveInternal());
    }

    private IEnumerator AutoSaveInternal()
    {
        var position = _saveIcon.transform.localPosition;
        // Places the icon 1.3 units in from the right edge. With 16 horizontal units shown, x = 8
        // - 1.3 = 6.7.
        position.x = 0.5f * Managers.screen.horizontalUnitsShown - 1.3f;
        _saveIcon.transform.localPosition = position;
        _saveIcon.gameObject.SetActive(true);
        _saveIcon.alpha = 0;
        _saveIcon.FadeIn(0.2f);
        // The icon is visible for 2 seconds before the save and 1 second after it, then fades out
        // and deactivates itself.
        yield return new WaitForSeconds(2f);
        Save(AutoSaveSlotName);
        yield return new WaitForSeconds(1f);
        _saveIcon.FadeOut(0.3f, SpriteFX.EndAction.Deactivate);
    }

    static string GetSaveName(string slotName)
    {
        // The version is padded to two digits: Version 34 with slot "AUTO" gives
        // "storage_v34_AUTO.dat". Changing Version changes the file name, so saves from another
        // version are not found.
        return string.Format("storage_v{0,2:00}_{1}.dat", Version, slotName);
    }

    public static void CheckAndReadySave(string slotName = AutoSaveSlotName)
    {
        checkingForSave = true;
        var saveName = GetSaveName(slotName);
        // The flag is cleared inside the callback, so callers must wait for checkingForSave to
        // turn false before reading readySave.
        Filer.Read(saveName, (exists, stream) =>
        {
            if (exists)
            {
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var json = reader.ReadToEnd();
                    ParseSave(json);
                }
            }
            else
            {
                readySave = null; 
            }
            checkingForSave = false;
        });
    }

    /// <summary>
    /// Parses a save bundled as a text asset synchronously, so the flag is already false on return.
    /// </summary>
    public static void CheckAndReadySave(TextAsset saveAsset)
    {
        checkingForSave = true;
        ParseSave(saveAsset.text);
        checkingForSave = false;
    }

    static void ParseSave(string json)
    {
        try
        {
            // JsonUtility exceptions are caught and leave readySave null, which callers treat the
            // same as a missing save.
            readySave = JsonUtility.FromJson<PersistentData>(json);
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Loading Failed: Save Format Corrupt.\n{0}", e);
            readySave = null; 
        }
    }

    /// <summary>
    /// IDs have the form name-n, where n is the first free number from 1. Two objects named Farmer
    /// become Farmer-1 and Farmer-2. It works only during Save, the only place where both
    /// dictionaries are created.
    /// </summary>
    public string GetID(Persistent forObject)
    {
        string id;
        if (_objectIDs.TryGetValue(forObject, out id))
            return id;
        int i = 0;
        do
        {
            ++i;
            id = string.Format("{0}-{1}", forObject.name, i);
        } while (_indexedObjects.ContainsKey(id));
        _indexedObjects[id] = forObject;
        _objectIDs[forObject] = id;
        return id;
    }

    public void Save(string slotName = AutoSaveSlotName, System.Action<bool> callback = null)
    {
        _isSerializing = true;

        var data = new PersistentData();
        data.version = Version;
        // IDs are fresh for each save; an object may get a different ID in the next save.
        _indexedObjects = new Dictionary<string, Persistent>();
        _objectIDs = new Dictionary<Persistent, string>();
        var level = GameObject.FindObjectOfType<Level>();
        var gameManager = GameObject.FindObjectOfType<Managers>();
        // Objects under the Level come first in the list, then those under Managers; inactive
        // children are included and filtered by ShouldPersist.
        data.objects.AddRange(SaveObjects(level.GetComponentsInChildren<Persistent>(true)));
        data.objects.AddRange(SaveObjects(gameManager.GetComponentsInChildren<Persistent>(true)));
        // The preview is written at the file's root so the player can be shown without creating
        // any objects.
        data.playerPreview = Managers.kingdom.player.GetPreviewData();
        var json = JsonUtility.ToJson(data, false);
        var saveName = GetSaveName(slotName);
        // The result is logged only when a callback is given, and the callback receives Filer's
        // success flag.
        Filer.Write(saveName, json, (success) =>
        {
            if (callback != null)
            {
                Debug.LogFormat("Saved Game {0}", success ? "SUCCESS" : "FAILED");
                callback(success);
            }
        });
        // The dictionaries are dropped right after writing starts; the JSON has already been
        // built.
        _indexedObjects = null;
        _objectIDs = null;

        _isSerializing = false;
    }

    void Log(string format, params object[] args)
    {
        if (logsEnabled)
            Debug.LogFormat("PersistentController: " + format, args);
    }

    /// <summary>
    /// Builds or locates the object for one saved entry, sets its local position and scale and
    /// registers it under its saved ID. A missing prefab or parent throws, which aborts the whole
    /// load in Load.
    /// </summary>
    Persistent CreateOrFind(ObjectData objectData)
    {
        Persistent loadInto = null;
        if (objectData.mode == PersistMode.CreateObject)
        {
            Log("Creating {0} (ID: {1}) @{2}", objectData.name, objectData.uniqueID, objectData.hierarchyPath);
            GameObject prefab;
            if (!_loadedPrefabs.TryGetValue(objectData.prefabPath, out prefab))
            {
                // Resources.Load's result, even null, is cached, so a missing prefab is looked up
                // only once per load before the throw.
                prefab = _loadedPrefabs[objectData.prefabPath] = Resources.Load<GameObject>(objectData.prefabPath);
            }
            if (prefab == null)
                throw new System.Exception(string.Format("{0}: Couldn't load {1}", this, objectData.prefabPath));
            var newObject = GameObject.Instantiate(prefab);
            Transform parent;
            // A parent link can be resolved only if the ancestor was registered earlier in this
            // load, which the createOrder sort makes possible.
            if (objectData.parentObject.Get() != null)
            {
                //Match the existing path
                parent = objectData.parentObject.GetComponent<Transform>().Find(objectData.hierarchyPath);
            }
            else
            {
                //No searching the hierarchy needed
                var parentObject = GameObject.Find(objectData.hierarchyPath);
                parent = parentObject != null ? parentObject.transform : null;
            }
            if (parent == null)
                throw new System.Exception(string.Format("{0}: Parent not found at {1}:{2}", this, objectData.parentObject.linkedObjectID, objectData.hierarchyPath));
            newObject.transform.SetParent(parent.transform);
            newObject.name = objectData.name;
            loadInto = newObject.GetComponent<Persistent>();
        }
        else if (objectData.mode == PersistMode.RestoreExisting)
        {
            Log("Finding {0} (ID: {1}) @{2}", objectData.name, objectData.uniqueID, objectData.hierarchyPath);
            // hierarchyPath ends in "/", so "Level/Town/" + "Shop" finds Level/Town/Shop.
            var foundObject = GameObject.Find(objectData.hierarchyPath + objectData.name);
            // A missing object is skipped, and the rest of the save still loads.
            if (foundObject == null)
            {
                Debug.LogFormat("object not found at {0}{1}", objectData.hierarchyPath, objectData.name);
                return null;
            }
            loadInto = foundObject.GetComponent<Persistent>();
        }
        loadInto.transform.localScale = objectData.localScale;
        loadInto.transform.localPosition = objectData.localPosition;
        // Add throws if two entries share a uniqueID.
        _indexedObjects.Add(objectData.uniqueID, loadInto);
        
        return loadInto;
    }

    public void LoadNamedSave(string slotName)
    {
        StartCoroutine(LoadNamedSaveInternal(slotName));
    }

    IEnumerator LoadNamedSaveInternal(string slotName)
    {
        CheckAndReadySave(slotName);
        // Waits for the read callback before deciding; a missing or corrupt file loads nothing.
        while (checkingForSave)
            yield return null;
        if (readySave != null)
            Load();
    }

    /// <summary>
    /// readySave must be set. Any exception during creation or application discards the save, logs
    /// a warning and asks Loader to load again with false.
    /// </summary>
    public void Load()
    {
        Managers.game.SetState(Game.State.Loading);
        _indexedObjects = new Dictionary<string, Persistent>();
        _loadedPrefabs = new Dictionary<string, GameObject>();
        // The level is cleared before the objects are rebuilt, so objects in CreateObject mode are
        // not duplicated.
        _level.ClearLevel();
        try
        {
            LoadObjects(readySave.objects);
            Randomizer.RandomizeChildren(_level.transform);

            if (Application.isPlaying)
            {
                Managers.OnLevelLoaded();
            }
        }
        catch (System.Exception e)
        {
            readySave = null;
            Debug.LogWarningFormat("Loading Failed: Save Data Corrupt.\n{0}", e);
            Loader.instance.Load(false);
        }
        // Cleared on both paths, so one parsed save is applied at most once.
        readySave = null;
    }

    List<ObjectData> SaveObjects(Persistent[] objects)
    {
        var list = new List<ObjectData>();
        for (int i = 0; i < objects.Length; ++i)
        {
            var persist = objects[i];
            // Objects that are inactive without persistInactive, or that have persistence switched
            // off, get no entry.
            if (persist.ShouldPersist())
            {
                var objectData = new ObjectData(persist);
                list.Add(objectData);
                Log("Saved {0} (ID: {1}) @{2}", persist, objectData.uniqueID, objectData.hierarchyPath);
            }
        }
        return list;
    }

    /// <summary>
    /// Works in two passes. First every object is created or found, so that all IDs are registered.
    /// Then every component's data is applied, so links to objects anywhere in the save can be
    /// resolved.
    /// </summary>
    List<Persistent> LoadObjects(List<ObjectData> objects)
    {
        _isLoading = true;

        //Order the objects so that the parents are created before the children
        objects.Sort((x, y) => x.createOrder.CompareTo(y.createOrder));

        //Create or find the objects, then when instantiating build the queue for loading parameters
        var allObjects = new List<Persistent>();
        var loadQueue = new List<LoadQueueItem>();
        for (int i = 0; i < objects.Count; ++i)
        {
            var objectData = objects[i];
            var loadInto = CreateOrFind(objectData);
            // A RestoreExisting object not found in the scene is skipped together with its
            // components.
            if (loadInto == null)
                continue;
            allObjects.Add(loadInto);
            foreach (var componentData in objectData.componentData2)
            {
                loadQueue.Add(new LoadQueueItem(componentData, loadInto, objectData.linkOrder));
            }
        }

        //Free up unused resources and memory from finding or instantiating objects
        Resources.UnloadUnusedAssets();

        //Order the components by the linkOrder so that they link up properly
        loadQueue.Sort((x, y) => x.loadOrder.CompareTo(y.loadOrder));

        //Apply the saved values to the components
        for (int i = 0; i < loadQueue.Count; ++i)
        {
            var loadInfo = loadQueue[i];
            // List.Sort is not stable, so components with equal loadOrder have no guaranteed
            // relative order.
            if (loadInfo.persistent.gameObject != null)
            {
                try
                {
                    // The component is looked up by the short type name stored at save time. The
                    // data object is rebuilt from JSON as the saved data type and handed to the
                    // component.
                    var component = loadInfo.persistent.GetComponent(System.Type.GetType(loadInfo.componentData.name)) as IPersistent;
                    var changeSetType = System.Type.GetType(loadInfo.componentData.type);
                    var changeSet = JsonUtility.FromJson(loadInfo.componentData.data, changeSetType);
                    component.ApplyData(changeSet);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e, loadInfo.persistent.gameObject);
                    // A failing component is logged and the remaining components are still
                    // applied.
                    continue;
                }
            }
        }

        //Clean Persistent
        _indexedObjects = null;
        _loadedPrefabs = null;
        _isLoading = false;
        return allObjects;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown ID. It is usable only while _indexedObjects
    /// exists, during Save or Load.
    /// </summary>
    public GameObject GetGameObject(string uniqueID)
    {
        return _indexedObjects[uniqueID].gameObject;
    }

    public void DeleteSavedGame(string slotName = AutoSaveSlotName)
    {
        Filer.Delete(GetSaveName(slotName));
    }

    //Cleanup Actions
    void OnDestroy()
    {
        // Removes the subscription made in Awake.
        Managers.kingdom.OnBecameSafe -= HandleOnBecameSafe;
    }
}
