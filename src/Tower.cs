/*
 * Holds a tower's level, which the inspector limits to 1 through 4.
 */
using UnityEngine;

public class Tower : MonoBehaviour 
{
	[Range(1, 4)]
	public int level;
}
