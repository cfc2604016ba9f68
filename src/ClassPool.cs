/*
 * Keeps a static free list for each type T. Spawn removes and returns the last cached item, or the
 * first one matching the predicate, and returns null when nothing fits. Despawn runs the optional
 * callback and then caches the instance; null instances are ignored.
 */
using System;
using System.Collections.Generic;

public static class ClassPool<T> where T : class
{
	private static List<T> cache = new List<T>();

	public static T Spawn ()
	{
		return Spawn(null);
	}

	public static T Spawn (Predicate<T> match)
	{
		// With no predicate, the item is taken from the end of the list, which is the most
		// recently despawned one.
		int index = match != null ? cache.FindIndex(match) : cache.Count - 1;
		if (index >= 0)
		{
			T item = cache[index];
			cache.RemoveAt(index);
			return item;
		}
		return default(T);
	}

	public static void Despawn (T instance)
	{
		Despawn(instance, null);
	}

	public static void Despawn (T instance, Action<T> onDespawn)
	{
		if (instance != null)
		{
			if (onDespawn != null)
				onDespawn(instance);
			cache.Add(instance);
		}
	}
}
