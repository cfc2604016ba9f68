/*
 * Runs the opening scene: it turns off the director, plays the intro track, fixes the camera on
 * the intro target, spawns two deer beside it, then starts the introduction, optional skip-hint
 * and move tutorial steps. The player can end the intro through PlayerTriedToMove only after the
 * unresponsive period and only once. EndIntro scatters the deer, records the intro as done, pans
 * the camera to the player after panDelay and sets the game to Playing. AbortIntro snaps the
 * camera to the player and fades the track without changing game state. RunIntro must run first,
 * because the camera and deer list are set inside its coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroSequence : MonoBehaviour
{
    public bool showSkipHintIfTutorialComplete;

    public float unresponsivePeriod;

    public float skipButtonHoldDuration;
    public float moveHintDelay;

    public float panDelay;

    public AudioEmitter playerMovesSound;

    public AudioEmitter introSoundTrack;

    public Deer deerPrefab;

    private MainCamera _mainCamera;

    private List<Deer> _deers;

    private IEnumerator _coroutine;

    private GameObject _cameraTarget;

    private bool _allowEndIntro;

    private bool _introEnded;

    public void RunIntro()
    {
        _coroutine = RunSequence();
        StartCoroutine(_coroutine);
    }

    private IEnumerator RunSequence()
    {
        _mainCamera = Require.Component<MainCamera>(Camera.main);
        Managers.director.playing = false;
        Managers.audioManager.PlayTrack(introSoundTrack);
        _cameraTarget = Require.UniqueGameObjectWithTag("CameraTargetIntro");
        _mainCamera.SetTarget(_cameraTarget, snap: true, useLead: false);
        _deers = new List<Deer>();
        for (int i = 0; i < 2; i++)
        {
            // Each deer lands at a random horizontal offset within 5 units on either side of the
            // camera target.
            var relativePos = new Vector3(Random.Range(-5f, 5f), 0);
            var deer = Pool.Spawn(deerPrefab);
            deer.transform.parent = GameObject.FindGameObjectWithTag("GameLayer").transform;
            deer.transform.position = _cameraTarget.transform.position + relativePos;
            // Deer right of the target are mirrored: an offset of 3 gives x scale -1, and an
            // offset of -2 gives 1.
            deer.transform.localScale = new Vector3(
                relativePos.x > 0 ? -1 : 1,
                1,
                1);
            _deers.Add(deer);
        }
        yield return new WaitForSeconds(2);
        Managers.tutorial.StartStep(TutorialManager.Step.Introduction);
        // If the tutorial was completed before and the skip hint is enabled, the skip hint
        // replaces the unresponsive wait, so the intro can be ended right away.
        if (showSkipHintIfTutorialComplete &&
            PrefsStore.GetInt(TutorialManager.PPTutorialCompleted, 0) == 1)
        {
            Managers.tutorial.StartStep(TutorialManager.Step.SkipIntro);
        }
        else
        {
            yield return new WaitForSeconds(unresponsivePeriod);
        }
        _allowEndIntro = true;
        // The move hint starts only if the intro has not ended yet, because EndIntro and
        // AbortIntro stop this coroutine.
        yield return new WaitForSeconds(moveHintDelay);
        Managers.tutorial.StartStep(TutorialManager.Step.Move);
    }

    public void AbortIntro()
    {
        _introEnded = true;
        // Stopping coroutines cancels any tutorial steps RunSequence has not yet started.
        StopAllCoroutines();
        _mainCamera.SetTarget(Managers.kingdom.player.gameObject, useLead: true, snap: true);
        Managers.audioManager.FadeCurrentTrack();
    }

    public void EndIntro()
    {
        _introEnded = true;
        StopAllCoroutines();
        playerMovesSound.Play(Managers.kingdom.player.transform.position);
        Managers.stats.SetBool(Stat.IntroDone, true);
        foreach (var deer in _deers)
        {
            deer.RunAwayFrom(Managers.kingdom.player.gameObject);
        }
        StartCoroutine(EndIntroInternal());
    }

    private IEnumerator EndIntroInternal()
    {
        yield return new WaitForSeconds(panDelay);
        // snap false makes the camera pan to the player instead of jumping.
        _mainCamera.SetTarget(Managers.kingdom.player.gameObject, snap: false, useLead: true);
        Managers.game.SetState(Game.State.Playing);
    }

    public void PlayerTriedToMove()
    {
        if (_allowEndIntro && !_introEnded)
        {
            EndIntro();
        }
    }
}
