using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The land itself: the layer spawned objects go under, the bounds of the level, its forests, the
/// season and the wind, and the grass, thickets and foliage that follow them. The season is a
/// value from 0 (summer) through 1 (autumn) to 2 (winter) that moves toward its target over
/// seasonChangeDays in-game days; only that value and its target are saved.
/// </summary>
public class World : Manager, IPersistent {

	const float SummerValue = 0f;
	const float AutumnValue = 1f;
	const float WinterValue = 2f;
	/// <summary>
	/// Foliage is recoloured each time the season has moved this far, not every frame.
	/// </summary>
	const float FoliageUpdateStep = 0.01f;
	/// <summary>
	/// A jump of the clock beyond this (a loaded save, a skip) moves the season by only this much.
	/// </summary>
	const float MaxDaysPerFrame = 1f / 24f;

	[Tooltip("Parent of spawned objects; found as the level's GameLayer when left empty")]
	public Transform gameLayer;

	[Tooltip("Left and right ends of the land; set from the level ground when a level loads")]
	public Sided<float> worldBounds = new Sided<float> { left = -100f, right = 100f };

	[Header("Seasons")]
	[Tooltip("In-game days one season takes to turn into the next")]
	public float seasonChangeDays = 2f;

	[Header("Wind")]
	[Tooltip("Largest wind of the slow swell")]
	public float windStrength = 0.8f;
	[Tooltip("How fast the swell changes")]
	public float windChangeSpeed = 0.05f;
	[Tooltip("Extra wind of the gusts that run along the land")]
	public float gustStrength = 0.3f;
	[Tooltip("Gusts per world unit")]
	public float gustFrequency = 0.15f;
	[Tooltip("How fast the gusts travel")]
	public float gustSpeed = 0.7f;

	[Header("Thickets")]
	public int maxThickets = 6;
	[Tooltip("Closest two thickets may grow to each other")]
	public float minThicketDistance = 8f;

	readonly List<Forest> _forests = new List<Forest>();
	readonly HashSet<Foliage> _foliage = new HashSet<Foliage>();
	readonly HashSet<Grass> _thickets = new HashSet<Grass>();

	float _season;
	float _seasonTarget;
	float _seasonAtFoliageUpdate;
	bool _foliageDirty;
	/// <summary>
	/// Director date in days when last read; negative until read.
	/// </summary>
	float _lastDate = -1f;
	float _windPhase;

	public List<Forest> forests {
		get { return _forests; }
	}

	/// <summary>
	/// Weights of the three seasons; they add up to 1, and next to each other only two are above
	/// 0.
	/// </summary>
	public float summerness {
		get { return Mathf.Clamp01(1f - Mathf.Abs(_season - SummerValue)); }
	}

	public float autumnness {
		get { return Mathf.Clamp01(1f - Mathf.Abs(_season - AutumnValue)); }
	}

	public float winterness {
		get { return Mathf.Clamp01(1f - Mathf.Abs(_season - WinterValue)); }
	}

	public override void Init() {
		if (gameLayer == null) {
			var level = FindObjectOfType<Level>();
			Transform layer = level != null ? level.transform.Find(ContentLayers.GameLayer.ToString()) : null;
			gameLayer = layer != null ? layer : transform;
		}
		_season = _seasonTarget = SummerValue;
		_seasonAtFoliageUpdate = _season;
		_lastDate = -1f;
		_windPhase = Random.Range(0f, 1000f);
	}

	public override void OnLevelLoaded() {
		var level = Managers.level;
		if (level != null && level.ground != null) {
			var ground = level.ground.GetComponent<BoxCollider2D>();
			if (ground != null) {
				float center = level.ground.transform.position.x;
				worldBounds.left = center - ground.size.x / 2f;
				worldBounds.right = center + ground.size.x / 2f;
			}
		}
		BuildForests();
		_foliageDirty = true;
	}

	#region Seasons

	/// <summary>
	/// Turns the season toward the given one over seasonChangeDays per season, or at once.
	/// </summary>
	public void GoToSeason(Season season, bool instant = false) {
		_seasonTarget = SeasonValue(season);
		if (instant) {
			_season = _seasonTarget;
			_foliageDirty = true;
		}
	}

	static float SeasonValue(Season season) {
		if ((season & Season.Winter) != 0) {
			return WinterValue;
		}
		if ((season & Season.Autumn) != 0) {
			return AutumnValue;
		}
		return SummerValue;
	}

	void Update() {
		float days = DaysPassed();
		if (_season != _seasonTarget) {
			float step = seasonChangeDays > 0f ? days / seasonChangeDays : Mathf.Abs(_seasonTarget - _season);
			if (Mathf.Abs(_seasonTarget - _season) <= step) {
				_season = _seasonTarget;
			} else {
				_season += Mathf.Sign(_seasonTarget - _season) * step;
			}
			if (Mathf.Abs(_season - _seasonAtFoliageUpdate) >= FoliageUpdateStep || _season == _seasonTarget) {
				_foliageDirty = true;
			}
		}
		if (_foliageDirty) {
			UpdateFoliage();
		}
	}

	/// <summary>
	/// In-game days since the last frame, read from the Director's clock, so the season stands
	/// still whenever the clock does.
	/// </summary>
	float DaysPassed() {
		var director = Managers.director;
		if (director == null) {
			return 0f;
		}
		float date = director.currentDay + director.currentTime / 24f;
		float passed = _lastDate >= 0f ? date - _lastDate : 0f;
		_lastDate = date;
		return Mathf.Clamp(passed, 0f, MaxDaysPerFrame);
	}

	void UpdateFoliage() {
		_foliageDirty = false;
		_seasonAtFoliageUpdate = _season;
		_foliage.RemoveWhere(f => f == null);
		// A copy, because a callback may end up adding or removing foliage.
		foreach (var foliage in new List<Foliage>(_foliage)) {
			if (foliage != null) {
				foliage.UpdateColorAndVisibility();
			}
		}
	}

	#endregion

	#region Wind

	/// <summary>
	/// The wind over the whole land, a slow swell between -windStrength and windStrength; positive
	/// blows to the right.
	/// </summary>
	public float Wind() {
		float t = (Time.time + _windPhase) * windChangeSpeed;
		// Two waves of unrelated periods, so the swell does not visibly repeat.
		return windStrength * (0.6f * Mathf.Sin(t) + 0.4f * Mathf.Sin(t * 2.71f + 1.3f));
	}

	public float WindSpeed() {
		return Wind();
	}

	/// <summary>
	/// The wind at a place: the swell plus gusts that travel along the land.
	/// </summary>
	public float WindSpeed(Vector3 position) {
		float phase = position.x * gustFrequency - (Time.time + _windPhase) * gustSpeed;
		return Wind() + gustStrength * Mathf.Sin(phase);
	}

	/// <summary>
	/// The wind kept within -1 to 1.
	/// </summary>
	public float WindSpeedCapped() {
		return Mathf.Clamp(WindSpeed(), -1f, 1f);
	}

	public float WindSpeedCapped(float x) {
		return Mathf.Clamp(WindSpeed(new Vector3(x, 0f, 0f)), -1f, 1f);
	}

	#endregion

	#region Registries

	public void AddFoliage(Foliage foliage) {
		_foliage.Add(foliage);
		// Set up in its Awake after registering, so it is coloured on the next frame.
		_foliageDirty = true;
	}

	public void RemoveFoliage(Foliage foliage) {
		_foliage.Remove(foliage);
	}

	public void AddGrass(Grass grass) {
	}

	public void RemoveGrass(Grass grass) {
		_thickets.Remove(grass);
	}

	public void AddThicket(Grass grass) {
		_thickets.Add(grass);
	}

	public void RemoveThicket(Grass grass) {
		_thickets.Remove(grass);
	}

	/// <summary>
	/// A patch that has a thicket keeps it; a new one needs a free place under the cap, far enough
	/// from every other thicket.
	/// </summary>
	public bool CanSpawnThicket(Grass grass) {
		_thickets.RemoveWhere(g => g == null);
		if (_thickets.Contains(grass)) {
			return true;
		}
		if (_thickets.Count >= maxThickets) {
			return false;
		}
		float x = grass.transform.position.x;
		foreach (var other in _thickets) {
			if (Mathf.Abs(other.transform.position.x - x) < minThicketDistance) {
				return false;
			}
		}
		return true;
	}

	public void RemoveForest(Forest forest) {
		_forests.Remove(forest);
	}

	#endregion

	#region Forests

	/// <summary>
	/// Gathers the level's forest items into forests: items that control the forest size start or
	/// join one, the others join one they overlap, and overlapping forests are merged.
	/// </summary>
	void BuildForests() {
		foreach (var old in _forests) {
			if (old != null) {
				Destroy(old.gameObject);
			}
		}
		_forests.Clear();

		var items = FindObjectsOfType<ForestItem>();
		foreach (var item in items) {
			item.UpdateRect();
		}
		foreach (var item in items) {
			if (item.controlsForestSize) {
				var forest = FindOverlappingForest(item);
				if (forest == null) {
					forest = CreateForest(item.rect);
				}
				forest.Add(item);
				item.SetForest(forest);
			}
		}
		foreach (var item in items) {
			if (!item.controlsForestSize) {
				var forest = FindOverlappingForest(item);
				if (forest != null) {
					forest.Add(item);
					item.SetForest(forest);
				}
			}
		}
		MergeOverlappingForests();
	}

	Forest FindOverlappingForest(ForestItem item) {
		foreach (var forest in _forests) {
			if (item.OverlapsForest(forest)) {
				return forest;
			}
		}
		return null;
	}

	Forest CreateForest(Rect region) {
		var go = new GameObject("Forest");
		// Inactive until set up, so GAPS wakes with its layer and makes the forest trigger.
		go.SetActive(false);
		go.transform.SetParent(gameLayer, false);
		var gaps = go.AddComponent<GAPS>();
		gaps.layer = LayerMask.GetMask(Layers.Forest);
		var forest = go.AddComponent<Forest>();
		go.SetActive(true);
		forest.SetRegion(region);
		_forests.Add(forest);
		return forest;
	}

	void MergeOverlappingForests() {
		bool merged = true;
		while (merged) {
			merged = false;
			for (int i = 0; i < _forests.Count && !merged; i++) {
				for (int j = i + 1; j < _forests.Count; j++) {
					if (_forests[i].Overlaps(_forests[j])) {
						var other = _forests[j];
						_forests[i].MergeWith(other);
						_forests.RemoveAt(j);
						Destroy(other.gameObject);
						merged = true;
						break;
					}
				}
			}
		}
	}

	#endregion

	#region Saving

	object IPersistent.RetrieveData() {
		return new WorldData() {
			season = _season,
			seasonTarget = _seasonTarget
		};
	}

	void IPersistent.ApplyData(object data) {
		var worldData = (WorldData)data;
		_season = worldData.season;
		_seasonTarget = worldData.seasonTarget;
		// The clock is being restored too; its jump must not move the season.
		_lastDate = -1f;
		_foliageDirty = true;
	}

	#endregion
}
