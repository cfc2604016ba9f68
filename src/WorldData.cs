/// <summary>
/// Holds two season values as serializable fields for saving.
/// </summary>
[System.Serializable]
public class WorldData
        {
            public float season;
            public float seasonTarget;
        }
