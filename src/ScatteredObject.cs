using UnityEngine;

/// <summary>
/// Placement data for a decoration prefab that Level scatters over the tiles whose "scatter" +
/// name toggle is on: objects go about spacing apart, each moved by up to irregularity times the
/// spacing, no closer than distFromRegionEdge to the region's ends, on the given content layer, and
/// never overlapping objects with the avoidOverlapWith tags. Adjacent objects keep their spacing
/// after the layer's parallax stretch.
/// </summary>
public class ScatteredObject : MonoBehaviour
{
	public float spacing = 1f;
	[Range(0f, 1f)]
	public float irregularity;
	public bool adjacent;
	public ContentLayers layer = ContentLayers.GameLayer;
	public float distFromRegionEdge;
	[TagSelector]
	public string[] avoidOverlapWith = new string[0];


	/// <summary>
	/// From the object's GAPS region, else its box collider, else half a unit.
	/// </summary>
	public float GetHalfWidth()
	{
		var gaps = GetComponent<GAPS>();
		if (gaps != null)
		{
			return 0.5f * gaps.region.width;
		}

		var box = GetComponent<BoxCollider2D>();
		if (box != null)
		{
			return 0.5f * box.size.x * Mathf.Abs(transform.localScale.x);
		}

		return 0.5f;
	}
}
