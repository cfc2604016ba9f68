/*
 * Drives the water shader material. SetReflectionBuffer maps a reflection render texture onto the
 * mesh's second UV set, converts pixel displacement limits into UV units, and caches the shader
 * vectors that Update keeps rewriting. Each frame, two displacement textures scroll, one with the
 * wind and one at a steady rate, and both shift with camera movement. Rain and snow calm the
 * displacement and dim the reflection. The xy of the displacement vector stay zero until
 * SetReflectionBuffer has run.
 */
using UnityEngine;

public class Water : MonoBehaviour
{
    private static int SPMaxDisplacement;
    private static int SPReflectionProperties;
    private static int SPColor;

    public Vector2 maxDisplacement;
    public float reflectionScale = 0.8f;

    private float _cameraLastPos;
    private float _scrollFast;
    private float _scrollSlow;
    private Material _material;
    private Vector4 _maxDisplacement;
    private Vector4 _reflectionProperties;

    private void Awake()
    {
        SPMaxDisplacement = Shader.PropertyToID("_MaxDisplacement");
        SPReflectionProperties = Shader.PropertyToID("_ReflectionProperties");
        SPColor = Shader.PropertyToID("_Color");

        _material = GetComponent<Renderer>().material;
    }

    private void Start()
    {
        _cameraLastPos = Camera.main.transform.position.x;
    }

    public void SetReflectionBuffer(RenderTexture reflectionBuffer)
    {
        _material.mainTexture = reflectionBuffer;


        _maxDisplacement = _material.GetVector(SPMaxDisplacement);
        // Converts the displacement limits from pixels into UV fractions of the buffer. For
        // example, 4 pixels on a 256-wide buffer gives 0.015625.
        _maxDisplacement.x = maxDisplacement.x / _material.mainTexture.width;
        _maxDisplacement.y = maxDisplacement.y / _material.mainTexture.height;
        _material.SetVector(SPMaxDisplacement, _maxDisplacement);

        _reflectionProperties = _material.GetVector(SPReflectionProperties);

        // buffer uv mapping
        // exagerate u offset
        float xOffset = ((transform.localScale.x * Dejiggler.pixelsPerUnit / reflectionBuffer.width) - 1f) / 2f;
        var mesh = Require.Component<MeshFilter>(this).mesh;
        var uvs = new Vector2[4];
        // Vertices 0 and 3 take the left edge and 1 and 2 the right. In y, 0 and 2 are top and 1
        // and 3 bottom, so the mesh must have exactly four vertices in this order.
        uvs[0].x = uvs[3].x = -xOffset;
        uvs[1].x = uvs[2].x = 1f + xOffset;
        // determine how far we are from the bottom of the screen
        var camera = Camera.main;
        var bottomOfScreen = camera.transform.position.y - camera.orthographicSize;
        var topOfBuffer = transform.position.y - (transform.localScale.y / 2f);
        var bufferHeight = reflectionBuffer.height / Dejiggler.pixelsPerUnit;
        // The distance from the screen bottom up to the water's top edge, measured in buffer
        // heights.
        var top = (topOfBuffer - bottomOfScreen) / bufferHeight;
        // The water's height is divided by reflectionScale, so the sampled strip is taller than
        // the water itself.
        var bottom = top - ((transform.localScale.y / bufferHeight) / reflectionScale);
        uvs[0].y = uvs[2].y = top;
        uvs[1].y = uvs[3].y = bottom;
        mesh.uv2 = uvs;
    }

    private void Update()
    {
        float cameraPos = Camera.main.transform.position.x;
        // A quarter of the camera's horizontal movement since the last frame is added to both
        // scrolls.
        float cameraMod = (cameraPos - _cameraLastPos) * 0.25f;
        _cameraLastPos = cameraPos;


        _scrollFast += Time.deltaTime * -Managers.world.Wind() * 0.1f + cameraMod;
        _scrollSlow += Time.deltaTime * 0.08f + cameraMod;

        // Rain and snow are combined. At 0 the vectors get 0.3, 0.2, 0.4 and 1; at 1 they get 0,
        // 0.4, 0 and 0.2.
        var rain = Managers.blender.state.rain.value + Managers.blender.state.snow.value;

        _maxDisplacement.z = (1 - rain) * 0.3f;
        _maxDisplacement.w = (1 + rain) * 0.2f;

        _reflectionProperties.z = 0.4f * (1 - rain);
        _reflectionProperties.w = 1 - 0.8f * rain;

        _material.SetColor(SPColor, Managers.blender.state.waterColor.value);
        _material.SetTextureOffset("_Displacement1Tex", new Vector2(_scrollSlow, 0));
        _material.SetTextureOffset("_Displacement2Tex", new Vector2(_scrollFast, 0));
        _material.SetVector(SPReflectionProperties, _reflectionProperties);
        _material.SetVector(SPMaxDisplacement, _maxDisplacement);
    }
}
