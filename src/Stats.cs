/*
 * Keeps a table of numeric game statistics keyed by Stat and raises OnStatChanged whenever a value
 * actually changes. Every setter goes through SetStat, which writes the table, fires the event and
 * copies the persistent subset into PrefsStore. While enabled, it listens for game start and end,
 * counts started games and sends analytics events built from current values. The whole table is
 * also saved and restored through IPersistent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions;

public class Stats : Manager, IPersistent
{
    public static event Action<Stat> OnStatChanged;

    private Dictionary<Stat, float> _stats;

    /// <summary>
    /// Only stats in this array are loaded from and written to PrefsStore; the rest live in the
    /// table and in IPersistent save data.
    /// </summary>
    private static readonly Stat[] PersistentStats = new Stat[] { Stat.NumberOfGamesStarted };

    public override void Init()
    {
        _stats = new Dictionary<Stat, float>();
        // Loading waits for the prefs callback, and each persistent stat missing from prefs starts
        // at 0.
        PrefsStore.CallWhenPrefsLoaded(() => {
            foreach (Stat stat in Enum.GetValues(typeof(Stat))) {
                if (Array.IndexOf(PersistentStats, stat) >= 0) {
                    _stats[stat] = PrefsStore.GetFloat(PrefsString(stat), 0);
                }
            }
        });
    }

    public void OnEnable()
    {
        Game.OnGameStart += HandleOnGameStart;
        Game.OnGameEnd += HandleOnGameEnd;
    }

    public void OnDisable()
    {
        Game.OnGameStart -= HandleOnGameStart;
        Game.OnGameEnd -= HandleOnGameEnd;
    }

    private string PrefsString(Stat stat)
    {
        return string.Format("Stat{0}", stat);
    }

    public void Increment(Stat stat, float amount = 1)
    {
        SetStat(stat, GetStat(stat) + amount);
    }

    public void Decrement(Stat stat)
    {
        SetStat(stat, GetStat(stat) - 1);
    }

    public void SetMax(Stat stat, float value)
    {
        SetStat(stat, Mathf.Max(GetStat(stat), value));
    }

    public void SetMin(Stat stat, float value)
    {
        // The missing-value default is float.MaxValue so that the first SetMin stores the given
        // value; with a default of 0, SetMin(stat, 5) on an empty stat would keep 0.
        SetStat(stat, Mathf.Min(GetStat(stat, float.MaxValue), value));
    }

    public void SetBool(Stat stat, bool value = true)
    {
        SetStat(stat, value ? 1 : 0);
    }

    public void SetStat(Stat stat, float value)
    {
        // A stat absent from the table counts as changed even when set to 0, so the first write
        // always fires OnStatChanged and persists.
        if (!_stats.TryGetValue(stat, out var f) || f != value)
        {
            _stats[stat] = value;

            if (OnStatChanged != null)
            {
                OnStatChanged(stat);
            }
            if (Array.IndexOf(PersistentStats, stat) > -1)
            {
                PrefsStore.SetFloat(PrefsString(stat), _stats[stat]);
            }
        }
    }

    public float GetStat(Stat stat, float defaultValue = 0)
    {
        return _stats.TryGetValue(stat, out var f) ? f : defaultValue;
    }

    public bool GetBool(Stat stat)
    {
        // The exact comparison with 1 matches what SetBool writes; any other value, such as 2
        // after an Increment, reads as false.
        return GetStat(stat) == 1;
    }

    public int GetInt(Stat stat)
    {
        return (int)GetStat(stat);
    }

    private void HandleOnGameStart()
    {
        // Incrementing first means the analytics event carries the updated count.
        Increment(Stat.NumberOfGamesStarted);
        Analytics.CustomEvent("OnStartGame", GetEventData(Stat.NumberOfGamesStarted));
    }

    private void HandleOnGameEnd()
    {
        Analytics.CustomEvent("OnGameOver", GetEventData(Stat.NumberOfGamesStarted, Stat.Day));
    }

    private IDictionary<string, object> GetEventData(params Stat[] desiredStats)
    {
        var result = new Dictionary<string, object>();

        foreach (Stat s in desiredStats)
        {
            result[s.ToString()] = _stats[s];
        }

        return result;
    }

    public string[] GetStatDisplayNames()
    {
        return Enum.GetNames(typeof(Stat));
    }

    public string[] GetStatDisplayValues()
    {
        var enums = Enum.GetValues(typeof(Stat));
        string[] displayValues = new string[enums.Length];

        for (int i=0; i<enums.Length; i++)
        {
            // The format shows at most two decimals: 3.456 becomes "3.46" and 2 becomes "2".
            displayValues[i] = GetStat((Stat)i).ToString("0.##");
        }

        return displayValues;
    }

    #region Data

    object IPersistent.RetrieveData()
    {
        StatsData result = new StatsData();
        result.pairs = new List<StatPair>();

        foreach (KeyValuePair<Stat, float> item in _stats)
        {
            result.pairs.Add(new StatPair(item.Key, item.Value));
        }

        return result;
    }

    void IPersistent.ApplyData(object data)
    {
        StatsData statsData = (StatsData)data;

        for (int i = 0; i < statsData.pairs.Count; i++)
        {
            StatPair pair = statsData.pairs[i];
            // Saved entries overwrite matching keys, and stats missing from the data keep their
            // current values.
            _stats[pair.k] = pair.v;
        }
    }

    #endregion
}
