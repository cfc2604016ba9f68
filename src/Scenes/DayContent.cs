using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using ParticlePlayground;

/// <summary>
/// The day and its sound: the Day assets the Director schedules, the lighting and weather states
/// the Blender fades between (every weather the days use, for each season and part of day), the
/// music tracks, the ambient regions and states, and the camera's follow and shake settings.
/// </summary>
public static class DayContent
{
	public static Day firstDay;
	public static Day firstAutumnDay;
	public static Day firstWinterDay;
	public static List<Day> regularDays;
	public static Day bossDay;
	public static Day recoveryDay;

	public static BlenderState nightState;
	public static BlenderState forestState;
	public static BlenderState winterForestState;
	public static BlenderState brightForestState;

	public static List<AudioEmitter> dayTracks;
	public static AudioEmitter menuTrack;
	public static AudioEmitter introTrack;
	public static AudioEmitter victoryTrack;
	public static AudioEmitter creditsTrack;

	const Season AllSeasons = Season.Summer | Season.Autumn | Season.Winter;
	const BlenderState.Weather Rain = BlenderState.Weather.Precipitation;

	public static void Register()
	{
		foreach (Season season in new[] { Season.Summer, Season.Autumn, Season.Winter }) {
			foreach (var weather in new[] { BlenderState.Weather.Clear, Rain }) {
				foreach (BlenderState.PartOfDay part in Enum.GetValues(typeof(BlenderState.PartOfDay))) {
					Weather(season, weather, part);
				}
			}
		}
		nightState = Resources.Load<BlenderState>("Blender/Summer Clear Night");
		forestState = Blender("Forest", BlenderState.Category.Forest, new Color(0.5f, 0.6f, 0.5f));
		winterForestState = Blender("Winter Forest", BlenderState.Category.Forest, new Color(0.6f, 0.65f, 0.75f));
		brightForestState = Blender("Bright Forest", BlenderState.Category.Forest, Color.white);

		dayTracks = new List<AudioEmitter>();
		var dayTheme = DayTrack("Day Theme", 90f);
		var bossTheme = DayTrack("Boss Theme", 60f);
		firstDay = Day("First Day", Season.Summer, BlenderState.Weather.Clear, DayTrack("First Day Theme", 90f), 5f);
		regularDays = new List<Day> {
			Day("Clear Day", AllSeasons, BlenderState.Weather.Clear, dayTheme, 6f),
			Day("Rainy Day", AllSeasons, BlenderState.Weather.Clear | Rain, dayTheme, 6f)
		};
		bossDay = Day("Boss Day", AllSeasons, Rain, dayTheme, 6f);
		bossDay.tracks.Add(new Day.TrackPlay { soundTrack = bossTheme, anchorTime = 21f });
		recoveryDay = Day("Recovery Day", AllSeasons, BlenderState.Weather.Clear, DayTrack("Calm Theme", 90f), 6f);
		firstAutumnDay = Day("First Autumn Day", Season.Autumn, BlenderState.Weather.Clear, DayTrack("Autumn Theme", 90f), 6f);
		firstWinterDay = Day("First Winter Day", Season.Winter, Rain, DayTrack("Winter Theme", 90f), 6f);

		menuTrack = Track("Menu Theme", 60f);
		menuTrack.GetComponent<AudioSource>().loop = true;
		introTrack = Track("Intro Theme", 30f);
		victoryTrack = Track("Victory Theme", 20f);
		creditsTrack = Track("Credits Theme", 60f);
	}

	/// <summary>
	/// The clock, at fifteen seconds an hour so that a wave walking at one unit a second from the
	/// farthest portal the blocks allow (some 230 units out) leaves after the day starts and
	/// reaches the campfire at 23:00; and the days it picks from.
	/// </summary>
	public static void SetUp(Director director)
	{
		director.secondsPerInGameHour = 15f;
		director.waveAtCastle = 23f;
		director.firstDay = firstDay;
		director.firstAutumnDay = firstAutumnDay;
		director.firstWinterDay = firstWinterDay;
		director.regularDays = regularDays;
		director.bossDays = new List<Day> { bossDay };
		director.recoveryDays = new List<Day> { recoveryDay };
		EnemyContent.SetUp(director);
	}

	/// <summary>
	/// The game starts before dawn, in the light of a clear summer night.
	/// </summary>
	public static void SetUp(Blender blender)
	{
		blender.initialStack = new[] { nightState };
	}

	public static void SetUp(Holder holder)
	{
		holder.music = new List<AudioEmitter>(dayTracks);
	}

	/// <summary>
	/// The forest lighting states, a snapshot per region, and the wind and rain loops.
	/// </summary>
	public static void SetUp(AmbientManager ambient)
	{
		ambient.forestState = forestState;
		ambient.winterForestState = winterForestState;
		ambient.debugBrightForestState = brightForestState;
		ambient.ambientMixer = new AudioMixer();
		ambient.snapshots = new AudioMixerSnapshot[Enum.GetValues(typeof(AmbientManager.Region)).Length];
		for (int i = 0; i < ambient.snapshots.Length; i++) {
			ambient.snapshots[i] = new AudioMixerSnapshot();
		}
		ambient.ambientEmitters = new[] { Loop("Wind"), Loop("Rain") };
	}

	/// <summary>
	/// The view leads up to three units ahead of the ruler, eases onto a new target at one to ten
	/// units a second, and shakes briefly.
	/// </summary>
	public static void SetUp(MainCamera camera)
	{
		camera.seekSpeedByDistance = AnimationCurve.Linear(0f, 1f, 10f, 10f);
		camera.leadOverTime = AnimationCurve.Linear(0f, 0f, 2f, 3f);
		camera.maxLeadSpeed = 2f;
		camera.shakeDuration = 0.3f;
		camera.shakeStrength = new Vector2(0.2f, 0.2f);
		camera.shakeVibrato = 10;
		camera.shakeRandomness = 90f;
	}

	/// <summary>
	/// The intro, victory and credits tracks of the main scene (the menu's track is linked where
	/// the menu is built).
	/// </summary>
	public static void LinkMusic()
	{
		UnityEngine.Object.FindObjectOfType<IntroSequence>().introSoundTrack = introTrack;
		var game = UnityEngine.Object.FindObjectOfType<Game>();
		game.victoryMusic = victoryTrack;
		game.creditsMusic = creditsTrack;
	}

	/// <summary>
	/// The sky and the weather under the main camera, following the clock and the Blender's current
	/// state: rain and snow, clouds (which the debug panel's fog switch clears), stars, the sun by
	/// day and the moon by night, the screen's additive colour, and a sound of the night.
	/// </summary>
	public static void BuildSky(GameObject camera)
	{
		var sky = SceneKit.Make("Sky", camera);
		foreach (Precipitation.Type type in Enum.GetValues(typeof(Precipitation.Type))) {
			var precipitation = SceneKit.Make(type.ToString(), sky, typeof(PlaygroundParticlesC)).AddComponent<Precipitation>();
			precipitation.type = type;
			precipitation.GetComponent<PlaygroundParticlesC>().particleCount = 100;
		}

		var clouds = SceneKit.Make("Clouds", sky).AddComponent<CloudController>();
		clouds.cloudPrefab = SceneKit.Prefab("Cloud", typeof(SpriteRenderer)).AddComponent<Cloud>();
		clouds.cloudPrefab.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(4f, 2f);
		clouds.depth = 10f;
		clouds.width = 30f;
		clouds.maxClouds = 10;
		clouds.density = new BlenderFloatReference { parameterName = "cloudDensity" };
		clouds.baseColor = new BlenderColorReference { parameterName = "cloudBaseColor" };
		clouds.highlightColor = new BlenderColorReference { parameterName = "cloudHighlightColor" };
		clouds.yCurve = AnimationCurve.Linear(0f, 6f, 1f, 10f);
		clouds.scaleCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.5f);
		clouds.parallaxRatioCurve = AnimationCurve.Linear(0f, 0.8f, 1f, 0.2f);
		clouds.canBeDisabledByDebugSwitch = true;

		SceneKit.Make("Stars", sky, typeof(PlaygroundParticlesC), typeof(Stars)).GetComponent<PlaygroundParticlesC>().particleCount = 100;
		CelestialBody("Sun", sky, 6f, 20f, "sun");
		CelestialBody("Moon", sky, 20f, 6f, "moon");
		SceneKit.Make("Post FX", camera, typeof(MeshRenderer), typeof(PostFX));

		var night = SceneKit.Make("Night Sound", sky, typeof(AudioSource), typeof(TimeBasedAudio));
		night.GetComponent<AudioSource>().clip = SceneKit.Silence("Night Sound", 10f);
		night.GetComponent<AudioSource>().loop = true;
		night.GetComponent<AudioSource>().playOnAwake = false;
		night.GetComponent<TimeBasedAudio>().startTime = 20f;
		night.GetComponent<TimeBasedAudio>().endTime = 6f;
	}

	/// <summary>
	/// The sun or the moon: above the view from its rising to its setting hour, tinted by the
	/// Blender's colours of its name, with a glow as its child.
	/// </summary>
	static void CelestialBody(string name, GameObject sky, float risesAt, float setsAt, string colours)
	{
		var go = SceneKit.Make(name, sky, typeof(SpriteRenderer));
		go.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(2f, 2f);
		SceneKit.Make("Glow", go, typeof(SpriteRenderer));
		var body = go.AddComponent<CelestialBody>();
		body.orbitScale = new Vector2(12f, 8f);
		body.risesAt = risesAt;
		body.setsAt = setsAt;
		body.tintColor = new BlenderColorReference { parameterName = colours + "Tint" };
		body.glowColor = new BlenderColorReference { parameterName = colours + "GlowColor" };
	}

	/// <summary>
	/// A region of the given width centred in a block's layer, whose ambience the camera hears.
	/// </summary>
	public static void AddAmbientRegion(GameObject layer, AmbientManager.Region region, float width)
	{
		var go = SceneKit.Make("Ambience " + region, layer, typeof(GAPS), typeof(AmbientRegion));
		go.GetComponent<GAPS>().region = new Rect(-width / 2f, 0f, width, 8f);
		go.GetComponent<AmbientRegion>().region = region;
	}

	/// <summary>
	/// A day of the given seasons and weathers that plays its track from the given hour.
	/// </summary>
	static Day Day(string name, Season seasons, BlenderState.Weather weathers, AudioEmitter track, float hour)
	{
		var day = SceneKit.Asset<Day>(name);
		day.seasonOptions = seasons;
		day.weatherOptions = weathers;
		day.tracks = new List<Day.TrackPlay> { new Day.TrackPlay { soundTrack = track, anchorTime = hour } };
		EngineHost.RegisterResource("Days/" + name, day);
		return day;
	}

	/// <summary>
	/// The light of a part of day: warm at dawn and evening, white by day, dark blue with stars at
	/// night; rain (snow in winter) and clouds in wet weather.
	/// </summary>
	static void Weather(Season season, BlenderState.Weather weather, BlenderState.PartOfDay part)
	{
		Color[] light = { new Color(0.8f, 0.6f, 0.5f), Color.white, new Color(0.8f, 0.5f, 0.4f), new Color(0.2f, 0.25f, 0.45f) };
		bool wet = weather == Rain;
		var state = Blender(season + " " + weather + " " + part, BlenderState.Category.Weather, light[(int)part]);
		state.season = season;
		state.weather = weather;
		state.partOfDay = part;
		state.stars = Value(part == BlenderState.PartOfDay.Night ? 1f : 0f);
		state.cloudDensity = Value(wet ? 0.8f : 0.2f);
		state.rain = Value(wet && season != Season.Winter ? 1f : 0f);
		state.snow = Value(wet && season == Season.Winter ? 1f : 0f);
	}

	static BlenderFloat Value(float value)
	{
		return new BlenderFloat { enabled = true, value = value };
	}

	/// <summary>
	/// A lighting state with its ambient colour, registered under Blender/.
	/// </summary>
	static BlenderState Blender(string name, BlenderState.Category category, Color ambient)
	{
		var state = SceneKit.Asset<BlenderState>(name);
		state.category = category;
		state.ambientColor = new BlenderColor { enabled = true, value = ambient };
		EngineHost.RegisterResource("Blender/" + name, state);
		return state;
	}

	/// <summary>
	/// A music track: a silent clip of the given length on the music channel.
	/// </summary>
	static AudioEmitter Track(string name, float seconds)
	{
		var emitter = SceneKit.Prefab(name, typeof(AudioSource)).AddComponent<AudioEmitter>();
		emitter.clips = new[] { SceneKit.Silence(name, seconds) };
		emitter.channel = AudioEmitter.Channel.Music;
		return emitter;
	}

	/// <summary>
	/// A track the days play, which the Holder finds by name.
	/// </summary>
	static AudioEmitter DayTrack(string name, float seconds)
	{
		var track = Track(name, seconds);
		dayTracks.Add(track);
		return track;
	}

	static AudioSource Loop(string name)
	{
		var source = SceneKit.Prefab(name, typeof(AudioSource)).GetComponent<AudioSource>();
		source.clip = SceneKit.Silence(name, 10f);
		source.loop = true;
		return source;
	}
}
