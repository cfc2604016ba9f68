/*
 * Holds the game's inspector-assigned assets (banner sprites, prefabs, terrain sprites, music,
 * level configs) and builds lookup tables from them in Init. Init collects every loaded Wave, the
 * music list and every BlenderState under the "Blender" resources folder into dictionaries keyed
 * by asset name, then switches the pixel fonts to point filtering. GetWave, GetMusic and
 * GetBlenderState read those dictionaries, so Init must run before them. Duplicate asset names
 * make Init throw, and an unknown name makes the getters throw KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

public class Holder : Manager
{
    [Header("Sprites")]
    public Sprite[] bannerPatterns;
    public Sprite[] bannerEmblems;

    public List<BannerPattern> patterns;

    public List<BannerEmblem> emblems;

    [Header("Prefabs")]
    public Grass grassPrefab;

    public Snow snowPrefab;

    public Character beggarPrefab;

    public Character peasantPrefab;

    public Character archerPrefab;

    public Character farmerPrefab;

    public Character workerPrefab;

    public Character knightPrefab;

    public Dog dogPrefab;

    public Coin coinPrefab;

    public Coin christmasPresentPrefab;

    public GameObject splashMidPrefab;

    public GameObject buildingDustPrefab;

    public SpriteRenderer coinIndicator;

    public Fire firePrefab;

    public Wall[] wallPrefabs;

    public Tower[] towerPrefabs;

    public Farmland farmlandPrefab;

    [Header("Sprites")]
    public List<Sprite> grassSprites;

    public Sprite[] snowLowSprites;

    public Sprite[] snowMidSprites;

    public Sprite[] snowHighSprites;

    [Header("Asset Links")]
    public List<AudioEmitter> music;

    public LevelConfig expoLevelConfig;

    [EnumDict(typeof(Land))]
    public List<LevelConfig> levelConfigs;

    private Wave[] _allWaves;

    private BlenderState[] _allBlenderStates;

    private Dictionary<string, Wave> _waves;

    private Dictionary<string, AudioEmitter> _music;

    private Dictionary<string, BlenderState> _blenderStates;

    public override void Init()
    {
        // FindObjectsOfTypeAll returns Wave assets already loaded in memory, including inactive
        // ones, not only those under a Resources folder.
        _allWaves = Resources.FindObjectsOfTypeAll<Wave>();
        _waves = new Dictionary<string, Wave>();
        foreach (var w in _allWaves)
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so every Wave, music
            // emitter and blender state needs a unique name within its kind.
            _waves.Add(w.name, w);
        }

        _music = new Dictionary<string, AudioEmitter>();
        foreach (var m in music)
        {
            _music.Add(m.name, m);
        }

        _allBlenderStates = Resources.LoadAll<BlenderState>("Blender");
        _blenderStates = new Dictionary<string, BlenderState>();
        foreach (var state in _allBlenderStates)
        {
            _blenderStates.Add(state.name, state);
        }

        InitializePixelFonts();
    }

    public Wave GetWave(string name)
    {
        // A null wave name yields null instead of throwing, but any other name missing from the
        // table still throws.
        if (name == null)
        {
            return null;
        }
        return _waves[name];
    }

    public AudioEmitter GetMusic(string name)
    {
        return _music[name];
    }

    public BlenderState GetBlenderState(string name)
    {
        return _blenderStates[name];
    }

    /// <summary>
    /// Linear scan in load order: test-only and non-weather states are skipped, the first state
    /// matching all three of weather, season and part of day wins, and null means no match.
    /// </summary>
    public BlenderState GetBlenderWeatherState(BlenderState.Weather weather, Season season, BlenderState.PartOfDay partOfDay)
    {
        foreach (var state in _allBlenderStates)
        {
            if (state.testOnly || state.category != BlenderState.Category.Weather) continue;
            if (state.weather == weather && state.season == season && state.partOfDay == partOfDay)
            {
                return state;
            }
        }
        return null;
    }

    public static void InitializePixelFonts()
    {
        // Point filtering keeps the pixel glyphs sharp when scaled instead of blurring them; the
        // method is static so it can run without Init.
        Resources.Load<Font>("Fonts/Kingdom").material.mainTexture.filterMode = FilterMode.Point;
        Resources.Load<Font>("Fonts/stgotic").material.mainTexture.filterMode = FilterMode.Point;
        Resources.Load<Font>("Fonts/KingdomMenu").material.mainTexture.filterMode = FilterMode.Point;
        Resources.Load<Font>("Fonts/Zpix").material.mainTexture.filterMode = FilterMode.Point;
    }
}
