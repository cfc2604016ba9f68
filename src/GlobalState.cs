/*
 * Holds a static playthrough counter that starts at zero.
 */
using UnityEngine;

public class GlobalState {

    public static int numberOfPlaythroughsInCurrentSession = 0;
}
