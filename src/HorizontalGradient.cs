/*
 * Each frame colours the first four vertices of this object's mesh from blender colour references,
 * giving a two-colour fade whose top end is, by default, the bottom colour with zero alpha.
 * Vertices 0 and 2 take the bottom colour and 1 and 3 the top one.
 */
using UnityEngine;

public class HorizontalGradient : MonoBehaviour
{
    public bool topIsTransparent = true;

    public BlenderColorReference topColor;

    public BlenderColorReference bottomColor;

    private Color[] _colors;

    private MeshFilter _meshFilter;

    private void Awake()
    {
        _meshFilter = Require.Component<MeshFilter>(this);
        // The mesh needs at least four vertices for Update's writes; reading MeshFilter.mesh gives
        // this renderer its own mesh instance.
        _colors = new Color[_meshFilter.mesh.vertexCount];
        GetComponent<MeshRenderer>().enabled = true;
    }

    private void Update()
    {
        Color bottom = bottomColor.GetValue();
        Color top;
        if (topIsTransparent)
        {
            top = bottomColor.GetValue();
            top.a = 0;
        }
        else
        {
            top = topColor.GetValue();
        }

        _colors[0] = bottom;
        _colors[1] = top;
        _colors[2] = bottom;
        _colors[3] = top;

        _meshFilter.mesh.colors = _colors;
    }
}
