using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the scene builders share: objects with components under a parent, prefab roots, and the
/// blank placeholders that stand where the art and sound of the original project were.
/// </summary>
public static class SceneKit
{
	/// <summary>
	/// A new object under the parent with the given components (and those they require).
	/// </summary>
	public static GameObject Make(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name);
		if (parent != null) {
			go.transform.SetParent(parent, false);
		}
		foreach (var type in components) {
			go.AddComponent(type);
		}
		return go;
	}

	public static GameObject Make(string name, GameObject parent, params Type[] components)
	{
		return Make(name, parent == null ? null : parent.transform, components);
	}

	/// <summary>
	/// The root of a prefab: an asset that is never in a scene and only serves to be cloned.
	/// </summary>
	public static GameObject Prefab(string name, params Type[] components)
	{
		var go = EngineHost.Prefab(new GameObject(name));
		foreach (var type in components) {
			go.AddComponent(type);
		}
		return go;
	}

	/// <summary>
	/// A blank sprite of the given size in world units, its pivot at the bottom left.
	/// </summary>
	public static Sprite Blank(float width = 1f, float height = 1f)
	{
		return Sprite.Create(new Texture2D(Mathf.CeilToInt(width), Mathf.CeilToInt(height)), new Rect(0, 0, width, height), Vector2.zero, 1f);
	}

	/// <summary>
	/// A silent clip of the given length.
	/// </summary>
	public static AudioClip Silence(string name, float seconds)
	{
		return AudioClip.Create(name, Mathf.RoundToInt(seconds * 1000), 1, 1000, false);
	}

	/// <summary>
	/// A sound prefab that plays one second of silence.
	/// </summary>
	public static AudioEmitter Sound(string name)
	{
		var emitter = Prefab(name, typeof(AudioSource)).AddComponent<AudioEmitter>();
		emitter.clips = new[] { Silence(name, 1f) };
		return emitter;
	}

	static GameObject _effect;
	static ParticlePlayground.PlaygroundParticlesC _particles;
	static readonly Dictionary<string, AudioEmitter> _sounds = new Dictionary<string, AudioEmitter>();

	/// <summary>
	/// Links blank placeholders where the original content linked sounds, visual effect prefabs and
	/// particle systems: every such field of the hierarchy's components that is still empty. Each
	/// component class and field gets a sound of its own, as each had its own prefab, so AudioPool's
	/// cap on one sound never refuses another. An upgrade's next building (nextPrefab) is no effect:
	/// left empty, it is none.
	/// </summary>
	public static void LinkPlaceholders(GameObject root)
	{
		foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true)) {
			foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				if (field.GetValue(component) as UnityEngine.Object != null) {
					continue;
				}
				if (field.FieldType == typeof(AudioEmitter)) {
					var key = component.GetType().Name + "." + field.Name;
					AudioEmitter sound;
					if (!_sounds.TryGetValue(key, out sound)) {
						_sounds[key] = sound = Sound(key);
					}
					field.SetValue(component, sound);
				} else if (field.FieldType == typeof(ParticlePlayground.PlaygroundParticlesC)) {
					field.SetValue(component, _particles ?? (_particles = Prefab("Particles", typeof(ParticlePlayground.PlaygroundParticlesC)).GetComponent<ParticlePlayground.PlaygroundParticlesC>()));
				} else if (field.FieldType == typeof(GameObject) && field.Name.EndsWith("Prefab") && field.Name != "nextPrefab") {
					field.SetValue(component, _effect ?? (_effect = Prefab("Effect", typeof(SpriteRenderer), typeof(Animator))));
				}
			}
		}
	}

	/// <summary>
	/// LinkPlaceholders over every object of the scenes, at the end of a scene build.
	/// </summary>
	public static void LinkScenePlaceholders()
	{
		foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>()) {
			if (root.parent == null) {
				LinkPlaceholders(root.gameObject);
			}
		}
	}

	public static T Asset<T>(string name) where T : ScriptableObject
	{
		var asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		return asset;
	}
}
