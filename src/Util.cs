/*
 * Static helpers shared across the game. They format times, durations, Roman numerals and
 * collections as text, and pick the nearest object by x position, either overall or on one side.
 * There is also a ballistic aim solver, a polygon centroid, rectangle union, layer propagation and
 * an Android SDK query. The nested Delayed class runs one pending action at a time on an owner's
 * coroutine. None of these helpers keep state between calls, apart from the read-only Roman tables
 * and each Delayed instance's current coroutine.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Misc utility functions used throughout the code.
/// </summary>
public static class Util
{
    /// <summary>
    /// Parallel to RomanLetters, in descending order, with the subtractive pairs included. The
    /// greedy loop in RomanNumeral depends on both arrays staying aligned and sorted largest first.
    /// </summary>
    public static readonly int[] RomanValues = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
    public static readonly string[] RomanLetters = new string[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

    /// <summary>
    /// Treats the whole part of time as hours and the fraction as minutes. For example, 13.75 gives
    /// hours 13 and minutes 0.75 * 60 = 45, so the result is "13:45".
    /// </summary>
    public static string TimeToString(float time)
    {
        var hours = Mathf.FloorToInt(time);
        var mins = Mathf.FloorToInt((time - hours) * 60f);
        return hours.ToString("D2") + ":" + mins.ToString("D2");
    }
    /// <summary>
    /// Looks up the object's own Rigidbody2D and Collider2D and passes them to the string overload.
    /// Either component may be missing.
    /// </summary>
    public static string ColliderInfo2D(GameObject gameObject)
    {
        Rigidbody2D rigidbody = gameObject.GetComponent<Rigidbody2D>();
        Collider2D collider = gameObject.GetComponent<Collider2D>();
        return Util.ColliderInfo2D(gameObject.name, rigidbody, collider);
    }

    /// <summary>
    /// Each missing feature becomes an empty slot, so the spaces remain. A non-kinematic body with
    /// a non-trigger collider gives "name ( Rigidbody  Collider 2D)".
    /// </summary>
    public static string ColliderInfo2D(string name, Rigidbody2D rigidbody, Collider2D collider)
    {
        return string.Format("{0} ({1} {2} {3} {4})",
                name,
                rigidbody != null && rigidbody.isKinematic ? "Kinematic" : string.Empty,
                rigidbody != null ? "Rigidbody" : string.Empty,
                collider != null && collider.isTrigger ? "Trigger" : string.Empty,
                collider != null ? "Collider 2D" : string.Empty);
    }

    /// <summary>
    /// Hours are always shown, and minutes are added only when non-zero. For example, 2.5 gives
    /// "2h30m" and 3.0 gives "3h".
    /// </summary>
    public static string DurationToString(float time, bool isDuration = false)
    {
        var hours = Mathf.FloorToInt(time);
        var mins = Mathf.FloorToInt((time - hours) * 60f);
        string timeString = hours.ToString("D1") + "h";
        if (mins > 0)
        {
            timeString += mins.ToString("D2") + "m";
        }
        return timeString;
    }

    /// <summary>
    /// Finds the closest gameObject (based on the x position).
    /// </summary>
    /// <returns>The closest gameObject.</returns> 
    /// <param name="targetPosition">Target position X.</param>
    /// <param name="list">List of gameObjects.</param>
    public static GameObject FindClosestGameObject(float targetPosition, ICollection<GameObject> list)
    {
        float minDistanceSoFar = float.PositiveInfinity;
        GameObject closestGameObject = null;

        foreach (GameObject gameObject in list)
        {
            float distance = Mathf.Abs(gameObject.transform.position.x - targetPosition);
            if (distance < minDistanceSoFar)
            {
                closestGameObject = gameObject;
                minDistanceSoFar = distance;
            }
        }

        return closestGameObject;
    }

    /// <summary>
    /// Finds the closest MonoBehaviour (based on the x position).
    /// </summary>
    /// <returns>The closest.</returns>
    /// <param name="targetPosition">Target position X.</param>
    /// <param name="list">List.</param>
    /// <typeparam name="T">MonoBehaviour.</typeparam>
    public static T FindClosestObject<T>(float targetPosition, ICollection<T> list) where T : MonoBehaviour
    {
        float minDistanceSoFar = float.PositiveInfinity;
        T closestObject = null;

        foreach (T monoBehaviour in list)
        {
            float distance = Mathf.Abs(monoBehaviour.transform.position.x - targetPosition);
            if (distance < minDistanceSoFar)
            {
                closestObject = monoBehaviour;
                minDistanceSoFar = distance;
            }
        }

        return closestObject;
    }

    /// <summary>
    /// Finds the closest gameObject on a side (based on the x position).
    /// </summary>
    /// <returns>The closest gameObject.</returns>
    /// <param name="targetPosition">Target position X.</param>
    /// <param name="list">List of gameObjects.</param>
    /// <param name="direction">Side, where Right is 1 and Left is -1.</param>
    /// <param name="maxDistance">Maximum distance.</param>
    public static GameObject FindClosestGameObjectOnSide(float targetPosition, IEnumerable<GameObject> list, int direction, float maxDistance = float.PositiveInfinity)
    {
        float minDistanceSoFar = float.PositiveInfinity;
        GameObject closestGameObject = null;

        foreach (GameObject gameObject in list)
        {
            float distance = direction * (gameObject.transform.position.x - targetPosition);
            if (distance > 0 && distance < minDistanceSoFar && distance < maxDistance)
            {
                closestGameObject = gameObject;
                minDistanceSoFar = distance;
            }
        }

        return closestGameObject;
    }

    /// <summary>
    /// The side is the side of cutoff that targetPosition lies on, with a position exactly at
    /// cutoff counting as right. The search then runs outward from targetPosition itself, not from
    /// cutoff.
    /// </summary>
    public static GameObject FindClosestGameObjectOnSameSide(float targetPosition, IEnumerable<GameObject> list, float cutoff, float maxDistance = float.PositiveInfinity)
    {
        var direction = targetPosition < cutoff ? -1 : 1;
        return FindClosestGameObjectOnSide(targetPosition, list, direction, maxDistance);
    }

    /// <summary>
    /// Using closeTo as its own cutoff makes the generic search accept only objects strictly beyond
    /// closeTo in the given direction.
    /// </summary>
    public static T FindClosestObjectOnSide<T>(float closeTo, IEnumerable<T> list, int direction, float maxDistance = float.PositiveInfinity) where T : MonoBehaviour
    {
        return FindClosestObjectOnSideOfCutoff(closeTo, list, direction, closeTo, maxDistance);
    }

    /// <summary>
    /// Objects must lie strictly past cutoff on the same side as closeTo, and distance is measured
    /// to closeTo. With cutoff 0 and closeTo 5, an object at 3 qualifies at distance 2, while one
    /// at -1 is excluded.
    /// </summary>
    public static T FindClosestObjectOnSameSide<T>(float closeTo, IEnumerable<T> list, float cutoff, float maxDistance = float.PositiveInfinity) where T : MonoBehaviour
    {
        var direction = closeTo < cutoff ? -1 : 1;
        return FindClosestObjectOnSideOfCutoff(closeTo, list, direction, cutoff, maxDistance);
    }

    /// <summary>
    /// Splits the side test, which is against cutoff, from the distance measure, which is absolute
    /// distance to closeTo. Both public generic wrappers rely on this split.
    /// </summary>
    private static T FindClosestObjectOnSideOfCutoff<T>(float closeTo, IEnumerable<T> list, int direction, float cutoff, float maxDistance = float.PositiveInfinity) where T : MonoBehaviour
    {
        float minDistanceSoFar = float.MaxValue;
        T closestObject = null;

        foreach (T monoBehaviour in list)
        {
            float x = monoBehaviour.transform.position.x;
            float offsetFromCutoff = x - cutoff;
            float distance = Mathf.Abs(x - closeTo);
            if (offsetFromCutoff * direction > 0f && distance < minDistanceSoFar && distance < maxDistance)
            {
                closestObject = monoBehaviour;
                minDistanceSoFar = distance;
            }
        }

        return closestObject;
    }

    /// <summary>
    /// Returns the smallest rectangle covering both inputs by taking the outer edges on each axis.
    /// </summary>
    public static Rect RectUnion(Rect a, Rect b)
    {
        return new Rect
        {
            xMin = Mathf.Min(a.xMin, b.xMin),
            xMax = Mathf.Max(a.xMax, b.xMax),
            yMin = Mathf.Min(a.yMin, b.yMin),
            yMax = Mathf.Max(a.yMax, b.yMax)
        };
    }

    /// <summary>
    /// Wraps any time into the range [0, 24), negative values included. For example, 25.5 gives 1.5
    /// and -1 gives 23.
    /// </summary>
    public static float Time24(float time)
    {
        return time - 24f * Mathf.Floor(time / 24f);
    }

    /// <summary>
    /// Uses amplitude decibels, 20 * log10. A volume of 1 gives 0 dB and 0.5 gives about -6.02 dB.
    /// Zero or negative volume returns a fixed floor of -144 instead of taking the log of a
    /// non-positive number.
    /// </summary>
    public static float LinearToDecibel(float volume)
    {
        if (volume > 0)
        {
            return 20f * Mathf.Log10(volume);
        }
        else
        {
            return -144f;
        }
    }
    /// <summary>
    /// Greedy conversion that subtracts the largest fitting value repeatedly. For 14, it adds "X"
    /// leaving 4, then "IV", giving "XIV". Zero or negative input returns an empty string, because
    /// n / value is never positive.
    /// </summary>
    public static string RomanNumeral(int n)
    {
        var result = string.Empty;

        for (var index = 0; index < RomanLetters.Length; ++index)
        {
            while (n / RomanValues[index] > 0)
            {
                result += RomanLetters[index];
                n -= RomanValues[index];
            }
        }

        return result;
    }

    /// <summary>
    /// Linear reverse lookup that returns the first key whose value matches under the default
    /// equality, in dictionary enumeration order. Returns null if no value matches.
    /// </summary>
    public static string GetKeyFromValue<T>(T value, Dictionary<string, T> dictionary)
    {
        foreach (var pair in dictionary)
        {
            if (EqualityComparer<T>.Default.Equals(pair.Value, value))
            {
                return pair.Key;
            }
        }
        return null;
    }

    /// <summary>
    /// Writes one "key : value" line per pair, each ending in a newline, including the last.
    /// </summary>
    public static string DictToString<TK, TV>(Dictionary<TK, TV> dict)
    {
        var str = string.Empty;
        foreach (var pair in dict)
        {
            str += string.Format("{0} : {1}\n", pair.Key, pair.Value);
        }
        return str;
    }

    /// <summary>
    /// Each element is followed by ", ", so a non-empty result always ends with a trailing
    /// separator.
    /// </summary>
    public static string ListToString<T>(List<T> list)
    {
        string str = string.Empty;
        foreach (T i in list)
        {
            str += string.Format("{0}, ", i);
        }
        return str;
    }

    /// <summary>
    /// Left maps to Right, and every other value maps to Left.
    /// </summary>
    public static Side Opposite(Side side)
    {
        return side == Side.Left ? Side.Right : Side.Left;
    }

    // Returns true if a is before b given the side
    public static bool OnSideOf(float a, Side side, float b)
    {
        if (side == Side.Left)
        {
            return a < b;
        }
        else
        {
            return a > b;
        }
    }

    /// <summary>
    /// Adds the same item amount times. Zero or negative amounts add nothing.
    /// </summary>
    public static void AddMultiple<T>(List<T> list, T item, int amount)
    {
        while (amount-- > 0)
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// The hitBox x and y act as an offset of the box's lower-left corner from the transform
    /// position. Half the size is added to move to the cube's centre, and only position is used,
    /// not rotation or scale.
    /// </summary>
    public static void DrawHitBox(Transform transform, Rect hitBox)
    {
        Gizmos.color = new Color(1, 0, 0, 0.5f);
        Vector3 scale = new Vector3(hitBox.width, hitBox.height, 1);
        Gizmos.DrawCube(transform.position + new Vector3(hitBox.x, hitBox.y) + 0.5f * scale, new Vector3(hitBox.width, hitBox.height, 1));
    }

    /// <summary>
    /// Strict on both ends and accepts the points in either order. A target equal to an endpoint,
    /// or two equal points, gives false.
    /// </summary>
    public static bool Between(float target, float pointA, float pointB)
    {
        return (pointA < target && target < pointB) || (pointB < target && target < pointA);
    }

    private const float OneOverSqrtTwo = 0.70710678f;

    /// <summary>
    /// Solves for launch directions that reach target, relative to the launcher, at speed force
    /// under Physics2D gravity, using tan θ = (v² ± √(v⁴ − g(gx² + 2yv²))) / (gx). With force 10, g
    /// 10 and target (10, 0), the root is 0, so both shots are (100, 100) normalized, which is 45°.
    /// Returns true with the flat and lofted directions when the root is non-negative.
    /// </summary>
    public static bool ComputeTrajectoryAngle(Vector2 target, float force, out Vector2 lowShot, out Vector2 highShot)
    {
        //see: http://forum.unity3d.com/threads/projectile-angle-based-on-fixed-velocity-and-distance-required.256462/#post-1677460
        //Ballistic angle problem: if you know your z, you can compute the initial pitch angle you need to hit the target.
        //let's call gravity is negative...
        float v2 = force * force;
        float v4 = v2 * v2;
        // Gravity's y is negated here to get its magnitude as a positive number.
        float gv2 = -Physics2D.gravity.y;
        float x = target.x;
        float y = target.y;

        float root = v4 - gv2 * (gv2 * x * x + 2f * y * v2);
        // A negative discriminant means the target is out of reach at this speed. Both outputs are
        // then set to a 45° direction toward the target's side, and the method returns false.
        if (root < 0)
        {
            //can't compute, no solution in that shot =-(
            //still, you have at least one trajectori going somewhere between "straight to enemy" and "straight to the sky"
            highShot.x = x > 0 ? OneOverSqrtTwo : -OneOverSqrtTwo;
            highShot.y = OneOverSqrtTwo;
            lowShot = highShot;
            return false;
        }
        float rootSqrt = Mathf.Sqrt(root);
        // Direction (gx, v² ± root) has slope tan θ. Its x carries the sign of the target's x, so
        // shots to the left point left.
        lowShot = new Vector2(gv2 * x, v2 - rootSqrt).normalized;
        highShot = new Vector2(gv2 * x, v2 + rootSqrt).normalized;
        return true;
    }

    //see: http://stackoverflow.com/questions/15057079/how-can-i-calculate-the-center-of-gravity-of-two-or-more-polygons
    //you may also want to check: http://answers.unity3d.com/answers/897429/view.html
    public static Vector2 GetCentroid(Vector2[] poly)
    {
        float accumulatedArea = 0.0f;
        float centerX = 0.0f;
        float centerY = 0.0f;

        for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
        {
            //j is previous vertex to i
            float cross = poly[i].x * poly[j].y - poly[j].x * poly[i].y;
            accumulatedArea += cross;

            centerX += (poly[i].x + poly[j].x) * cross;
            centerY += (poly[i].y + poly[j].y) * cross;
        }

        // An empty array, fewer than three vertices, or collinear points all give zero area.
        if (Mathf.Abs(accumulatedArea) < 1E-7f)
            return Vector2.zero;  // Avoid division by zero

        // The sum already holds twice the area, so multiplying by 3 gives the 6 × area divisor.
        accumulatedArea *= 3f;
        return new Vector2(centerX / accumulatedArea, centerY / accumulatedArea);
    }

    public static string JoinDictKeys<T>(string separator, Dictionary<string, T> dict)
    {
        // Keys appear in dictionary enumeration order.
        return string.Join(separator, new List<string>(dict.Keys).ToArray());
    }

    /// <summary>
    /// Depth-first walk that sets the layer on the object and every descendant. A null root does
    /// nothing.
    /// </summary>
    public static void SetLayerRecursively(GameObject gameObject, int newLayer)
    {
        if (null == gameObject)
        {
            return;
        }
        gameObject.layer = newLayer;
        foreach (Transform child in gameObject.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    public static int GetSDKLevel()
    {
        // Reads the Android field android.os.Build.VERSION.SDK_INT through JNI, where "I" is the
        // JNI signature for int. This only works when running on Android.
        IntPtr clazz = AndroidJNI.FindClass("android.os.Build$VERSION");
        IntPtr field = AndroidJNI.GetStaticFieldID(clazz, "SDK_INT", "I");
        return AndroidJNI.GetStaticIntField(clazz, field);
    }

    /// <summary>
    /// Holds one delayed action on an owner's coroutine. Calling Do again restarts the wait instead
    /// of queuing a second run. The coroutine belongs to owner, so Unity stops it if owner's
    /// GameObject is deactivated or destroyed.
    /// </summary>
    public class Delayed
    {
        private readonly Action _action;
        private readonly MonoBehaviour _owner;
        private Coroutine _current;

        public Delayed(Action action, MonoBehaviour owner)
        {
            _action = action;
            _owner = owner;
        }

        public void Do(float delay)
        {
            // Cancels any pending run first, so only the latest delay counts.
            Abort();
            _current = _owner.StartCoroutine(Routine(delay));
        }

        public void Abort()
        {
            if (_current != null)
            {
                _owner.StopCoroutine(_current);
                _current = null;
            }
        }

        private IEnumerator Routine(float delay)
        {
            // Realtime wait, so the delay ignores Time.timeScale, including when the game is
            // paused.
            yield return new WaitForSecondsRealtime(delay);
            _action();
        }
    }
}
