/*
 * Turns a building into a job that finishes once build points reach buildPoints. While unfinished,
 * the building's GameObject is inactive and a Scaffolding child, moved out under the same parent,
 * stands in and shows progress. Points come either from an auto-build coroutine at autoBuildRate
 * points per second or from workers, one point per finished unit. On completion the scaffolding is
 * removed, the building is shown, the work is withdrawn and OnConstructionComplete fires. Saved
 * points have to be applied before Start to take effect.
 */
using System;
using System.Collections;
using UnityEngine;

public class WorkableBuilding : Workable, IPersistent
{
    public Action OnConstructionComplete;

    public int buildPoints;
    public float autoBuildRate;
    public AudioEmitter buildingSound;
    public AudioEmitter buildingCompleteSound;

    /// <summary>
    /// Has the same test as WorkAvailable and is true until the points reach buildPoints.
    /// </summary>
    public bool underConstruction { get { return _currentBuildPoints < buildPoints; } }

    /// <summary>
    /// Kept as a float but only raised in whole steps and clamped to buildPoints.
    /// </summary>
    float _currentBuildPoints;
    Scaffolding _scaffolding;
    /// <summary>
    /// Time of the last building sound, used to throttle repeats.
    /// </summary>
    float _buildSoundLastPlayed;
    AudioEmitter _buildSoundPlaying;

    void Start()
    {
        _scaffolding = GetComponentInChildren<Scaffolding>(true);
        _scaffolding.building = gameObject;

        if (_currentBuildPoints < buildPoints)
        {
            _scaffolding.gameObject.SetActive(true);
            // The scaffolding is reparented before the building is deactivated so that it stays
            // active in the scene.
            _scaffolding.transform.parent = transform.parent;
            gameObject.SetActive(false);

            _scaffolding.SetProgress(_currentBuildPoints, buildPoints);

            if (autoBuildRate > 0f && _scaffolding != null)
            {
                // Runs on the scaffolding because coroutines cannot run on the now inactive
                // building.
                _scaffolding.StartCoroutine(AutoBuild());
            }
            else
            {
                // Buildings without auto-build wait for workers instead.
                Managers.kingdom.AddWork(this);
            }
        }
        else
        {
            _scaffolding.gameObject.SetActive(false);
            // A building that is already finished, for example from loaded points, never shows
            // scaffolding.
            Destroy(_scaffolding.gameObject);
        }
    }

    /// <summary>
    /// Finishes at once without the completion sounds and without stopping a playing build sound.
    /// </summary>
    public void CompleteConstruction()
    {
        _currentBuildPoints = buildPoints;
        ConstructionComplete();
    }

    public override bool WorkAvailable()
    {
        return _currentBuildPoints < buildPoints;
    }

    public override float GetWorkOffset(Worker worker)
    {
        return 0.5f * worker.workPositionOffset;
    }

    /// <summary>
    /// Returns false so each worker adds one point per assignment, then stops and triggers a
    /// reassignment.
    /// </summary>
    public override bool OnWorkFinish(Worker worker)
    {
        if (WorkAvailable())
        {
            IncrementBuild();
        }
        return false;
    }

    /// <summary>
    /// Adds one point every 1/autoBuildRate seconds. At a rate of 2 with 10 build points, it adds
    /// one point every 0.5 s and finishes after about 5 s.
    /// </summary>
    IEnumerator AutoBuild()
    {
        while (WorkAvailable())
        {
            IncrementBuild(1);
            yield return new WaitForSeconds(1f / autoBuildRate);
        }
    }

    void IncrementBuild(int addPoints = 1)
    {
        // The clamp keeps points from going past buildPoints, so the completion check runs once.
        _currentBuildPoints = Mathf.Clamp(_currentBuildPoints + addPoints, 0f, buildPoints);

        // The sound replays only after 1.5 times the first clip's length has passed, so with a 2 s
        // clip it plays at most every 3 s.
        if (buildingSound != null && Time.time - _buildSoundLastPlayed > buildingSound.clips[0].length * 1.5f)
        {
            _buildSoundLastPlayed = Time.time;
            _buildSoundPlaying = buildingSound.Play(transform.position);
        }

        if (_scaffolding != null)
        {
            _scaffolding.SetProgress(_currentBuildPoints, buildPoints);
        }

        if (_currentBuildPoints >= buildPoints)
        {
            ConstructionComplete();

            if (buildingCompleteSound != null)
            {
                buildingCompleteSound.Play(transform.position);
            }

            if (_buildSoundPlaying != null)
            {
                _buildSoundPlaying.Stop();
                _buildSoundPlaying = null;
            }
        }
    }

    void ConstructionComplete()
    {
        if (_scaffolding != null)
        {
            _scaffolding.CompleteAndRemove();
        }

        // Reactivates the building that Start deactivated while it was under construction.
        gameObject.SetActive(true);

        Managers.kingdom.RemoveWork(this);

        if (OnConstructionComplete != null)
        {
            OnConstructionComplete();
        }
    }

    public object RetrieveData()
    {
        WorkableBuildingData retData = new WorkableBuildingData();
        retData.currentBuildPoints = _currentBuildPoints;
        return retData;
    }

    public void ApplyData(object data)
    {
        // A direct cast, so data of any other type throws InvalidCastException.
        WorkableBuildingData buildingData = (WorkableBuildingData)data;
        _currentBuildPoints = buildingData.currentBuildPoints;
    }

    /// <summary>
    /// The scaffolding is no longer a child of the building, so it has to be destroyed explicitly
    /// along with the building.
    /// </summary>
    void OnDestroy()
    {
        Managers.kingdom.RemoveWork(this);

        if (_scaffolding != null)
        {
            Destroy(_scaffolding.gameObject);
        }
    }
}

[System.Serializable]
class WorkableBuildingData
{
    public float currentBuildPoints;
}
