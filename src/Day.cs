using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A kind of day the Director can schedule (assets under Resources/Days): the seasons it may be
/// picked in, the weathers it draws from and the music tracks it plays.
/// </summary>
public class Day : ScriptableObject {

	/// <summary>
	/// A track timed so that second trackAnchorInSeconds of it sounds at the hour anchorTime.
	/// </summary>
	[Serializable]
	public class TrackPlay {
		public AudioEmitter soundTrack;
		[TimeOfDay]
		public float anchorTime;
		public float trackAnchorInSeconds;
	}

	[EnumFlagButtons]
	public Season seasonOptions = Season.Summer | Season.Autumn | Season.Winter;

	[EnumFlagButtons]
	public BlenderState.Weather weatherOptions = BlenderState.Weather.Clear;

	public List<TrackPlay> tracks = new List<TrackPlay>();

	/// <summary>
	/// One of the weathers set in weatherOptions, each as likely; Clear when none is set.
	/// </summary>
	public BlenderState.Weather GetRandomWeatherOption() {
		var options = new List<BlenderState.Weather>();
		foreach (BlenderState.Weather weather in Enum.GetValues(typeof(BlenderState.Weather))) {
			if ((weatherOptions & weather) != 0) {
				options.Add(weather);
			}
		}
		if (options.Count == 0) {
			return BlenderState.Weather.Clear;
		}
		return options[Random.Range(0, options.Count)];
	}
}
