/*
 * Mixes the ambient audio and forest blender state from per-frame region weights. During a frame,
 * AmbientRegion components report weights through SetRegionWeight. LateUpdate then turns the
 * accumulated weights into a snapshot blend and a forest fader weight, and clears them for the
 * next frame. It also maps wind and rain strength to mixer volumes in decibels. It swaps the
 * forest blender state when winterness crosses 0.5.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AmbientManager : Manager {
    public enum Region {
        Default, Forest, Castle
    }
    public AudioMixer ambientMixer;
    [EnumDict(typeof(Region))]
    public AudioMixerSnapshot[] snapshots;
    public BlenderState forestState, winterForestState, debugBrightForestState;
    public AudioSource[] ambientEmitters;

    /// <summary>
    /// Indexed by (int)Region. Default is never reported directly and is always derived as whatever
    /// weight is left over.
    /// </summary>
    private float[] _weights;
    private bool _weightUpdated;
    private BlenderStateFader _forestFader;
    private bool _winterForest;
    private bool _debugBrightForest;
    public bool debugBrightForest {
        get {
            return _debugBrightForest;
        }
        set {
            // The fader is replaced only when the flag actually changes, so repeated sets don't
            // stack new blender states.
            if (_debugBrightForest != value) {
                _debugBrightForest = value;
                if (_debugBrightForest) {
                    _forestFader = Managers.blender.AddState(debugBrightForestState, 0f, 1f, 1f);
                }
                else {
                    _forestFader = Managers.blender.AddState(forestState, 0f, 1f, 1f);
                }
            }
        }
    }

    public override void Init() {
        _weights = new float[System.Enum.GetNames(typeof(Region)).Length];
        _forestFader = Managers.blender.AddState(forestState, 0f, 1f, 1f);
        var transform_ambients = Require.UniqueGameObjectWithTag("AmbientEmitters").transform;
        foreach (var ambient in ambientEmitters) {
            var emitter = Object.Instantiate(ambient);
            emitter.transform.SetParent(transform_ambients);
            emitter.transform.position = Vector3.zero;
        }
    }

    public override void OnLevelLoaded() {
        _forestFader = Managers.blender.AddState(forestState, 0f, 1f, 1f);
        // Forces a push on the next LateUpdate even if no region reports. This gives Default the
        // full weight of 1.
        _weightUpdated = true;
    }

    public void SetRegionWeight(Region region, float weight) {
        // When several regions of one type overlap, the strongest report in the frame wins rather
        // than being summed.
        _weights[(int)region] = Mathf.Max(_weights[(int)region], weight);
        _weightUpdated = true;
    }

    void LateUpdate() {
        var windVolume = 0.3f + 0.7f * Mathf.Abs(Managers.world.WindSpeedCapped());
        // Maps linear gain to decibels. Wind 0 gives gain 0.3, about -10.5 dB. The +0.0001 avoids
        // log10(0): zero rain gives -80 dB instead of negative infinity.
        var windVolDb = 20f * Mathf.Log10(windVolume + 0.0001f);
        ambientMixer.SetFloat("WindVol", windVolDb);
        ambientMixer.SetFloat("ForestWindVol", windVolDb);

        var rainVolume = Managers.blender.state.rain.value;
        var rainVolDb = 20f * Mathf.Log10(rainVolume + 0.0001f);
        ambientMixer.SetFloat("RainVol", rainVolDb);

        var wintering = Managers.world.winterness > 0.5f;
        if (wintering != _winterForest) {
            _winterForest = wintering;
            if (_winterForest) {
                // A new fader starts from the current forest weight, so the swap doesn't jump the
                // blend.
                _forestFader = Managers.blender.AddState(winterForestState, 10f, 0f, _weights[(int)Region.Forest]);
            }
            else {
                _forestFader = Managers.blender.AddState(forestState, 5f, 0f, _weights[(int)Region.Forest]);
            }
        }

        if (_weightUpdated) {
            _weights[(int)Region.Default] = 1f - _weights[(int)Region.Forest] - _weights[(int)Region.Castle];
            ambientMixer.TransitionToSnapshots(snapshots, _weights, 0f);
            _forestFader.weight = _weights[(int)Region.Forest];
            // Forest and Castle are zeroed so next frame's reports rebuild them from scratch. A
            // region that stops reporting therefore drops out.
            _weights[(int)Region.Forest] = _weights[(int)Region.Castle] = 0f;
            _weightUpdated = false;
        }
    }
}
