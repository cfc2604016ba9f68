/*
 * An asset, creatable from the asset menu, that holds a font, a size and an all-caps flag.
 */
using UnityEngine;

[CreateAssetMenu]
public class FontSettings : ScriptableObject
{
	public Font font;
	public int size;
	public bool allCaps;
}
