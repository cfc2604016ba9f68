/*
 * Centralises the scene lookups that must succeed, so a missing or doubled object fails at once
 * with a message naming what was sought and where. The public methods first pass their owner
 * through Owner, or null-check it directly, then make a single Unity query. They turn an empty
 * result into Missing's exception, and the tag and type searches also reject extra matches.
 * ChildWithName and ChildWithTag share FindChild's breadth-first walk, and every message is worded
 * by Describe and Missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fail-fast lookups. Each returns what it finds and throws an InvalidOperationException naming
/// what is missing, and where, when it finds nothing. UniqueGameObjectWithTag and ObjectOfType
/// also throw when they find more than one.
/// </summary>
public static class Require {

	public static T Component<T>(Component owner) where T : Component {
		// Unity's overloaded == makes a destroyed owner compare equal to null too, so a destroyed
		// owner fails here with the "null owner" message instead of inside GetComponent.
		if (owner == null) {
			throw Missing("a " + typeof(T).Name + " component", "on a null owner");
		}
		// Delegates to the GameObject overload, so both overloads word their failures the same
		// way.
		return Component<T>(owner.gameObject);
	}

	public static T Component<T>(GameObject owner) where T : Component {
		if (owner == null) {
			throw Missing("a " + typeof(T).Name + " component", "on a null owner");
		}
		T found = owner.GetComponent<T>();
		if (found == null) {
			throw Missing("a " + typeof(T).Name + " component", Describe(owner));
		}
		return found;
	}

	public static T ComponentInChildren<T>(Component owner) where T : Component {
		// GetComponentInChildren checks the owner's own GameObject before its descendants, and by
		// default it skips inactive children.
		T found = Owner(owner, typeof(T).Name).GetComponentInChildren<T>();
		if (found == null) {
			throw Missing("a " + typeof(T).Name + " component", Describe(owner.gameObject) + " or its children");
		}
		return found;
	}

	public static T ComponentInParent<T>(Component owner) where T : Component {
		// GetComponentInParent also checks the owner's own GameObject first, then walks up the
		// parent chain.
		T found = Owner(owner, typeof(T).Name).GetComponentInParent<T>();
		if (found == null) {
			throw Missing("a " + typeof(T).Name + " component", Describe(owner.gameObject) + " or its parents");
		}
		return found;
	}

	/// <summary>
	/// Inactive children are searched unless includeInactive is false.
	/// </summary>
	public static T[] ComponentsInChildren<T>(Component owner, bool includeInactive = true) where T : Component {
		T[] found = Owner(owner, typeof(T).Name).GetComponentsInChildren<T>(includeInactive);
		// The null check and the length check give the same exception, so callers only ever get a
		// non-empty array back.
		if (found == null || found.Length == 0) {
			throw Missing("any " + typeof(T).Name + " component", Describe(owner.gameObject) + " or its children");
		}
		return found;
	}

	public static GameObject UniqueGameObjectWithTag(string tag) {
		// FindGameObjectsWithTag only returns active objects, so an inactive object carrying the
		// tag is neither found nor counted as a duplicate.
		GameObject[] found = GameObject.FindGameObjectsWithTag(tag);
		if (found == null || found.Length == 0) {
			throw Missing("a GameObject with tag '" + tag + "'", "in the scene");
		}
		// Two objects with the tag give "found 2" rather than an arbitrary pick, so a lookup never
		// depends on the order Unity returns them in.
		if (found.Length > 1) {
			throw new InvalidOperationException("Require: expected one GameObject with tag '" + tag + "' but found " + found.Length + ".");
		}
		return found[0];
	}

	/// <summary>
	/// Searches every descendant of parent, nearest first, inactive ones included; parent itself
	/// does not count.
	/// </summary>
	public static Transform ChildWithName(string name, Component parent) {
		Transform found = FindChild(Owner(parent, "child '" + name + "'").transform, child => child.name == name);
		if (found == null) {
			throw Missing("a child named '" + name + "'", Describe(parent.gameObject));
		}
		return found;
	}

	/// <summary>
	/// Searches like ChildWithName, matching the tag instead of the name.
	/// </summary>
	public static Transform ChildWithTag(string tag, Component root) {
		Transform found = FindChild(Owner(root, "child tagged '" + tag + "'").transform, child => child.CompareTag(tag));
		if (found == null) {
			throw Missing("a child with tag '" + tag + "'", Describe(root.gameObject));
		}
		return found;
	}

	public static T ObjectOfType<T>() where T : UnityEngine.Object {
		// FindObjectsOfType only sees active objects, so one active and one inactive instance
		// still pass as unique.
		T[] found = UnityEngine.Object.FindObjectsOfType<T>();
		if (found == null || found.Length == 0) {
			throw Missing("an object of type " + typeof(T).Name, "in the scene");
		}
		if (found.Length > 1) {
			throw new InvalidOperationException("Require: expected one object of type " + typeof(T).Name + " but found " + found.Length + ".");
		}
		return found[0];
	}

	private static Component Owner(Component owner, string lookingFor) {
		if (owner == null) {
			throw Missing(lookingFor, "on a null owner");
		}
		return owner;
	}

	/// <summary>
	/// Breadth-first: depth-1 children are tested before depth-2 ones, so with "A/B" and "C/A"
	/// under root, a search for "A" returns the direct child. Enumerating a Transform yields its
	/// direct children, inactive ones included, and the root is never tested.
	/// </summary>
	private static Transform FindChild(Transform root, Func<Transform, bool> match) {
		var queue = new Queue<Transform>();
		foreach (Transform child in root) {
			queue.Enqueue(child);
		}
		while (queue.Count > 0) {
			Transform current = queue.Dequeue();
			if (match(current)) {
				return current;
			}
			foreach (Transform child in current) {
				queue.Enqueue(child);
			}
		}
		return null;
	}

	private static string Describe(GameObject owner) {
		return "on '" + owner.name + "'";
	}

	private static InvalidOperationException Missing(string what, string where) {
		return new InvalidOperationException("Require: missing " + what + " " + where + ".");
	}
}
