/*
 * Animates a GameObject's position, uniform scale and rotation toward targets over a given time
 * without writing to its Transform. Each frame it sends the interpolated values as
 * onManipulatorPosition, onManipulatorScale and onManipulatorRotate messages, and whatever
 * receivers the object has apply them. A StartLerping overload clears all channel flags, restarts
 * the shared progress and captures start values from the current Transform for the chosen
 * channels. Update advances that progress through an easing curve. At 1 the flags clear, the
 * one-shot callback fires and the component may remove itself. The BEGIN phase of a scene close
 * cancels any lerp without firing the callback.
 */
using UnityEngine;
using System;

public class ItemMover : MonoBehaviour
{
    /// <summary>
    /// When true, only this component is destroyed after a lerp completes, not the GameObject.
    /// Awake resets it to false, so set it after adding the component.
    /// </summary>
    public bool destroyScriptAfterLerping { get; set; }

    bool _isLerpingPosition = false;
    bool _isLerpingScale = false;
    bool _isLerpingRotation = false;

    Transform _transform;
    GameObject _gameObject;
    /// <summary>
    /// Not cleared by a new StartLerping, so it fires when the newer lerp ends. A scene-close
    /// cancel leaves it pending.
    /// </summary>
    Action<GameObject> _callbackToFire;

    Vector3 _startPosition = Vector3.zero;
    Vector3 _endPosition = Vector3.zero;
	/// <summary>
	/// One float drives both x and y; the sent vector keeps z at 1.
	/// </summary>
	float _startScale = 1f;
    float _endScale = 1f;
    Quaternion _startRotation = Quaternion.identity;
    Quaternion _endRotation = Quaternion.identity;
    /// <summary>
    /// One progress value from 0 to 1 is shared by every active channel. Its initial 1 has no
    /// effect because no channel flag is set yet.
    /// </summary>
    float _lerpProgress = 1f;
    float _requestedLerpTime = 1f;

    void Awake() 
	{
        _transform = transform;
        _gameObject = gameObject;

        destroyScriptAfterLerping = false;

        Singleton.ScenesManager.OnSceneClose += OnSceneClose;
	}

    void OnDestroy() 
	{
        _callbackToFire = null;

        if (Singleton.IsValid)
            Singleton.ScenesManager.OnSceneClose -= OnSceneClose;
	}

    void OnSceneClose(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase) 
    {
        // Only the BEGIN phase cancels. The flags clear, but the callback and the destroy flag are
        // left untouched, so neither is acted on.
        if (phase == ScenesManager.LevelStatePhase.BEGIN)
        {
            ResetIsLerpingVariables();
        }
	}

    void Update() 
    {
        HandleLerpingProgress();
	}

    void HandleLerpingProgress()
    {
        bool isLerping = _isLerpingPosition || _isLerpingScale || _isLerpingRotation;

        if (isLerping)
        {
            // With time 2 and a 0.5 step, raw progress gains 0.25 per frame.
            _lerpProgress += Singleton.TimeMachine.deltaTimeReal / _requestedLerpTime;
            _lerpProgress = Mathf.Clamp01(_lerpProgress);

            // The eased value drives the interpolation, while the raw clamped _lerpProgress
            // decides when the lerp ends.
            float progress = MathUtils.Progress.AcceleratedSlowdown(_lerpProgress);

            if (_isLerpingPosition)
            {
                Vector3 newPosition = Vector3.Lerp(_startPosition, _endPosition, progress);
                // With DontRequireReceiver, a missing handler raises no error; the object simply
                // does not move.
                _gameObject.SendMessage("onManipulatorPosition", newPosition, SendMessageOptions.DontRequireReceiver);
            }

            if (_isLerpingScale)
            {
                // Going from scale 1 to 3 at an eased progress of 0.5 sends (2, 2, 1).
                Vector3 newScale = Vector3.Lerp(new Vector3(_startScale, _startScale, 1), new Vector3(_endScale, _endScale, 1), progress);
                _gameObject.SendMessage("onManipulatorScale", newScale, SendMessageOptions.DontRequireReceiver);
            }

            if (_isLerpingRotation)
            {
                // Quaternion.Lerp interpolates the components and normalizes the result rather
                // than using slerp.
                Quaternion newRotation = Quaternion.Lerp(_startRotation, _endRotation, progress);
                _gameObject.SendMessage("onManipulatorRotate", newRotation, SendMessageOptions.DontRequireReceiver);
            }

            if (_lerpProgress == 1f)
            { 
                HandleLerpingEnd(); 
            }
        }
    }

    void HandleLerpingEnd()
    {
        _isLerpingPosition = false;
        _isLerpingScale = false;
        _isLerpingRotation = false;

        if (_callbackToFire != null)
        {
            Action<GameObject> callback = _callbackToFire;
            // Cleared before firing, so the callback runs once per SetCallback.
            _callbackToFire = null;
            callback(_gameObject);
        }

        if (destroyScriptAfterLerping)
        {
            // Destroy(this) removes only this component, and Unity carries it out after the
            // current update.
            Destroy(this);
        }
    }

    void ResetIsLerpingVariables()
    {
        _isLerpingPosition = false;
        _isLerpingScale = false;
        _isLerpingRotation = false;
    }

    void StartLerpingInternal(float time)
    {
        // Restarting at 0 resets the timing even if a previous lerp was still underway.
        _lerpProgress = 0f;
        _requestedLerpTime = time;
    }

    void StartLerpingPositionInternal(Vector3 newPosition)
    {
        _isLerpingPosition = true;
        _startPosition = _transform.position;
        _endPosition = newPosition;
    }

    void StartLerpingScaleInternal(float newScale)
    {
        _isLerpingScale = true;
        // The start value reads only localScale.x, and scale works in local space, while position
        // and rotation start from world-space values.
        _startScale = _transform.localScale.x;
        _endScale = newScale;
    }

    void StartLerpingRotationInternal(Quaternion newRotation)
    { 
        _isLerpingRotation = true;
        _startRotation = _transform.rotation;
        _endRotation = newRotation;
    }

    public void StartLerping(float time, Vector3 newPosition)
    {
        // Clearing every flag first means a channel not named in this overload stops instead of
        // carrying on under the new timing.
        ResetIsLerpingVariables();

        StartLerpingInternal(time);
        StartLerpingPositionInternal(newPosition);
	}

    public void StartLerping(float time, float newScale)
    {
        ResetIsLerpingVariables();

        StartLerpingInternal(time);
        StartLerpingScaleInternal(newScale);
    }

    public void StartLerping(float time, Quaternion newRotation)
    {
        ResetIsLerpingVariables();

        StartLerpingInternal(time);
        StartLerpingRotationInternal(newRotation);
    }

    public void StartLerping(float time, Vector3 newPosition, float newScale)
    {
        ResetIsLerpingVariables();

        StartLerpingInternal(time);
        StartLerpingPositionInternal(newPosition);
        StartLerpingScaleInternal(newScale);
    }

    public void StartLerping(float time, float newScale, Quaternion newRotation)
    {
        ResetIsLerpingVariables();

        StartLerpingInternal(time);
        StartLerpingScaleInternal(newScale);
        StartLerpingRotationInternal(newRotation);
    }

    public void StartLerping(float time, Vector3 newPosition, Quaternion newRotation)
    {
        ResetIsLerpingVariables();

        StartLerpingInternal(time);
        StartLerpingPositionInternal(newPosition);
        StartLerpingRotationInternal(newRotation);
    }

    public void StartLerping(float time, Vector3 newPosition, float newScale, Quaternion newRotation)
    {
        ResetIsLerpingVariables();

        StartLerpingInternal(time);
        StartLerpingPositionInternal(newPosition);
        StartLerpingScaleInternal(newScale);
        StartLerpingRotationInternal(newRotation);
    }

    public void SetCallback (Action<GameObject> newCallback)
    {
        // Replaces any earlier callback; passing null clears it.
        _callbackToFire = newCallback;
    }
}
