/*
 * Each frame sets the sprite shader's wave cutoff to a fixed depth above its base object, then
 * mirrors its reflection about the top edge of the scene's water, scaled by the water's reflection
 * scale.
 */
using UnityEngine;

public class Submerged : MonoBehaviour
{
    [SerializeField]
    public float submergeDepth = 0.1875f;

    [SerializeField]
    public Transform reflection;

    public Transform basePositionedObject;

    SpriteRenderer _renderer;
    float _waterFlipAxis;
    float _waterReflectionScale;

    void Awake()
    {
        _renderer = Require.Component<SpriteRenderer>(this);
        Water water = FindObjectOfType<Water>();
        _waterFlipAxis = water.GetComponent<Renderer>().bounds.max.y;
        _waterReflectionScale = water.reflectionScale;
    }

    void Update()
    {
        float baseY = basePositionedObject.position.y;
        float cutoffHeight = baseY + submergeDepth;
        _renderer.material.SetFloat("_WaveCutoffHeight", cutoffHeight);

        Vector3 position = transform.position;
        // With the axis at 0, base at -1, own y at 0 and a depth of 0.1875, projectedDepth is
        // 1.625, and a scale of 2 puts the reflection at 0.8125.
        float projectedDepth = (_waterFlipAxis - baseY) + (position.y - baseY) - 2 * submergeDepth;
        position.y = _waterFlipAxis + projectedDepth / _waterReflectionScale;
        reflection.position = position;
    }
}
