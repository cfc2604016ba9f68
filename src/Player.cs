using UnityEngine;

/// <summary>
/// Player state for the world save; steed and passenger are stored as object IDs.
/// </summary>
[System.Serializable]
class PlayerData
{
    public Player.Model model;
    public SerializableColor skinColor;
    public PersistentObjectLink steed;
    public PersistentObjectLink passenger;
    public Player.Hat hat;
    public bool lostCrown;
}

/// <summary>
/// Small appearance summary stored at the top level of a save, alongside the world objects.
/// </summary>
[System.Serializable]
public class PlayerPreview
{
    public Player.Model model;
    public Player.Hat hat;
    public SerializableColor skinColor;
    public SerializableColor primaryColor;
    public SerializableColor secondaryColor;
    public string steedPrefabPath;
}
