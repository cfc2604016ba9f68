/*
 * Keeps key-value preferences as strings in memory and saves them as JSON through Filer. Reload
 * reads the file asynchronously into a fresh dictionary, then runs and clears callbacks queued
 * through CallWhenPrefsLoaded. Setters store strings and rewrite the whole file when something
 * changes after loading. Getters parse on demand and return the default for missing or unparsable
 * keys. Any access before loading logs a warning and starts a reload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;

// This serializable class is a container for the data stored by PrefsStore.
[Serializable]
class PrefsStorePair
{
	/// <summary>
	/// These field names become the keys of each pair in the JSON.
	/// </summary>
	public string k, v;

	public PrefsStorePair(string key, string value)
	{
		k = key;
		v = value;
	}
}

[Serializable]
class PrefsStoreData
{
	public bool isUnityBuggy = true;
	public List<PrefsStorePair> pairs = new List<PrefsStorePair>(); // JsonUtility needs an object at the top level, so the list is wrapped here
}


/// <summary>
/// PrefsStore is a replacement for PlayerPrefs, stored as a file through the Filer.
/// Loading and writing are asynchronous like the Filer.
/// </summary>
public static class PrefsStore
{
	static readonly string PrefsFilename = "preferences";



	//--- Public interface ---


	public static bool loaded { get; private set; }
	static event Action _onLoaded;

	static PrefsStorePair _dummyPair;
	static Dictionary<string, string> _data;
	static bool _loading;
	static bool _dirty;
	static bool _inOnLoadedCallback = false;





	public static void Reload()
	{
		_dummyPair = new PrefsStorePair("A", "B");

		// A Reload while a read is pending is ignored. The dictionary is replaced at once, before
		// the asynchronous read fills it.
		if (!_loading)
		{
			_loading = true;
			loaded = false;
			_data = new Dictionary<string, string>();

			Debug.LogFormat("Reloading Preferences...");

			Filer.Read(PrefsFilename, (exists, stream) =>
			{
				if (exists)
				{
					string content = null;
					try
					{
						content = (new StreamReader(stream, Encoding.UTF8)).ReadToEnd();
						var prefsData = JsonUtility.FromJson<PrefsStoreData>(content);
						foreach (var p in prefsData.pairs)
						{
							// Keys already present, such as ones set while the read was pending,
							// win over file values, and the first duplicate in the file wins.
							if (!_data.ContainsKey(p.k))
								_data[p.k] = p.v;
						}
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
						Debug.LogWarningFormat("Preferences file corrupted. Preferences reset.\nContent: {0}", content);
					}
				}
				else
				{
					Debug.LogWarning("Preferences not found. Created new.");
				}

				// Loading completes even after a failed parse, with whatever pairs were added
				// before the exception.
				loaded = true;
				_loading = false;
				_inOnLoadedCallback = true;
				OnPrefsLoaded();
				_inOnLoadedCallback = false;
			});
		}
	}


	public static void CallWhenPrefsLoaded(Action callback)
	{
		// After loading, the callback runs at once; otherwise it waits and runs once, since the
		// event is cleared after firing.
		if (loaded)
			callback();
		else
			_onLoaded += callback;
	}


	static void OnPrefsLoaded()
	{
		if (_onLoaded != null)
			_onLoaded();

		_onLoaded = null;
	}





	static void CheckLoaded()
	{
		if (!loaded)
		{
			Debug.LogWarningFormat("PrefsStore not loaded when requesting variable");

			if (!_loading)
				Reload();
		}
	}


	static void UpdateKey(string key, string value)
	{
		// Only a real change marks the data dirty. Before loading finishes, changes stay in memory
		// and are written by the first change after loading.
		if (!_data.ContainsKey(key) || _data[key] != value)
		{
			_data[key] = value;

			_dirty = true;
		}

		if (loaded)
			Write();
	}


	static void Write()
	{
		if (_dirty)
		{
			var prefsData = new PrefsStoreData();
			foreach (var p in _data)
			{
				prefsData.pairs.Add(new PrefsStorePair(p.Key, p.Value));
			}
			var json = JsonUtility.ToJson(prefsData);

			// The whole dictionary is written each time and the result is ignored.
			Filer.Write(PrefsFilename, json, (success) =>
			{
			});
		}

		_dirty = false;
	}




	//--- Interface ---


	public static void SetInt(string key, int val)
	{
		CheckLoaded();
		UpdateKey(key, val.ToString());
	}


	public static void SetFloat(string key, float val)
	{
		CheckLoaded();
		UpdateKey(key, val.ToString());
	}


	public static void SetString(string key, string val)
	{
		CheckLoaded();
		UpdateKey(key, val.ToString());
	}


	public static void SetBool(string key, bool val)
	{
		// Stored as 1 or 0, and GetBool treats only 1 as true.
		SetInt(key, val ? 1 : 0);
	}


	public static int GetInt(string key, int defaultVal = 0)
	{
		CheckLoaded();

		int i;
		if (_data.ContainsKey(key) && Int32.TryParse(_data[key], out i))
			return i;
		
		return defaultVal;
	}


	public static float GetFloat(string key, float defaultVal = 0f)
	{
		CheckLoaded();

		float f;
		if (_data.ContainsKey(key) && Single.TryParse(_data[key], out f))
			return f;
		
		return defaultVal;
	}


	public static string GetString(string key, string defaultVal = "")
	{
		CheckLoaded();

		if (_data.ContainsKey(key))
			return _data[key];
		
		return defaultVal;
	}


	public static bool GetBool(string key, bool defaultVal = false)
	{
		return GetInt(key, defaultVal ? 1 : 0) == 1;
	}


	public static void DeleteAll()
	{
		// Only the file is deleted; values already in memory stay.
		Filer.Delete(PrefsFilename);
	}
}
