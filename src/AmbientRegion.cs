/*
 * Reports to the ambient manager each frame how strongly the camera lies inside this region's
 * horizontal bounds.
 */
using UnityEngine;

[RequireComponent(typeof(GAPS))]
public class AmbientRegion : MonoBehaviour {
    public AmbientManager.Region region;
    public float edgeWidth = 8f;
    public float edgeShrink;

    private GAPS _gaps;
    private float _weight;

    void Awake() {
        _gaps = Require.Component<GAPS>(this);
    }

    void Start() {
        _weight = GetWeight();
        Managers.ambient.SetRegionWeight(region, _weight);
    }

    float GetWeight() {
        var cameraPos = Camera.main.transform.position.x;
        var bounds = _gaps.GetRegion();
        bounds.xMin += edgeShrink;
        bounds.xMax -= edgeShrink;
        if (bounds.xMin < cameraPos && cameraPos < bounds.xMax) {
            var dist = Mathf.Min(bounds.xMax - cameraPos, cameraPos - bounds.xMin);
            // This ramps from 0 at the edge to 1 at edgeWidth inside. For example, with bounds
            // 2..98 after shrinking and edgeWidth 8, a camera at x=6 gives 4/8 = 0.5.
            return Mathf.Min(dist / edgeWidth, 1f);
        }
        else {
            return 0f;
        }
    }

    void Update() {
        // Reported every frame, changed or not, since the manager resets weights after each push.
        _weight = GetWeight();
        Managers.ambient.SetRegionWeight(region, _weight);
    }
}
