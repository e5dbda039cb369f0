/*
 * Fades a full-scene sprite's alpha toward fully opaque or fully transparent over a requested
 * time, in response to Parameters events from the event manager. Start sizes the sprite to the
 * scene and registers the handler. Each event takes the alpha shown so far as its start point,
 * picks 1 or 0 as the target and switches to FADING. Update then advances progress every frame
 * until it reaches 1 and returns to IDLE, so a request arriving mid-fade continues from wherever
 * the alpha currently is.
 */
using UnityEngine;

public class BlackScreen : MonoBehaviour
{
    public class Parameters
    {
        public enum RequestedVisibilityState
        {
            SHOW, HIDE
        }

        /// <summary>
        /// Fade duration, in the same units as TimeMachine.deltaTimeReal, which is divided by it
        /// each frame.
        /// </summary>
        public readonly float time;
        public readonly RequestedVisibilityState requestedVisibilityState;

        public Parameters (RequestedVisibilityState requestedVisibilityState, float time)
        {
            this.time = time;
            this.requestedVisibilityState = requestedVisibilityState;
        }
    }

    enum State
    {
        IDLE, FADING
    }


    State _state = State.IDLE;

    public tk2dSlicedSprite sprite = null;

    float _fadingProgress = 0f;
    /// <summary>
    /// Alpha at the moment the latest request arrived; the fixed start of the current lerp.
    /// </summary>
    float _savedAlpha = 0f;


    float _requestedAlpha = 0f;
    /// <summary>
    /// Last alpha written to the sprite. It starts at 0, so the first fade lerps from transparent
    /// whatever alpha the sprite was authored with.
    /// </summary>
    float _currentAlpha = 0f;
    float _requestedTime = 0f;

    Vector2 _sceneSize = Vector2.zero;


    void Start()
    {
        _sceneSize = Usefull.Sprite.GetSceneSize();

        float sceneVirtualHeight = 1536;
        // 2.01 / 1536 gives a scale of about 0.00131 per sprite unit.
        float scale = 2.01f / sceneVirtualHeight;
        transform.localScale = new Vector3(scale, scale, 1.0f);

        sprite.dimensions = _sceneSize;

        Singleton.SiEventManager.RegisterEventHandler<Parameters>(OnNewParams);
    }

    void OnDestroy()
    {
        if (Singleton.IsValid)
            Singleton.SiEventManager.UnregisterEventHandler<Parameters>(OnNewParams);
    }

    void Update()
    {
        switch (_state)
        {
            case State.IDLE:
            break;
            case State.FADING:
            // With time 0.5 and a 0.1 step, progress gains 0.2 per frame and finishes in five
            // frames. Clamping makes the last step land exactly on 1, which the equality check
            // below needs in order to stop.
            _fadingProgress += Singleton.TimeMachine.deltaTimeReal / _requestedTime;
            _fadingProgress = Mathf.Clamp01(_fadingProgress);

            _currentAlpha = Mathf.Lerp(_savedAlpha, _requestedAlpha, MathUtils.Progress.Linear(_fadingProgress));
            SetAlpha(_currentAlpha);


            if (_fadingProgress == 1f)
            {
                ChangeState(State.IDLE);
            }
            break;
        }

    }


    void ChangeState(State newState)
    {
        _state = newState;
    }

    void SetAlpha(float alpha)
    {
        Color color = sprite.color;
        color.a = alpha;
        sprite.color = color;
    }

    void OnNewParams(Parameters parameters)
    {
        // Starting from the current rather than the previous target alpha lets a reversed request
        // mid-fade turn back smoothly instead of jumping.
        _savedAlpha = _currentAlpha;
        _fadingProgress = 0f;

        _requestedTime = parameters.time;

        _requestedAlpha = parameters.requestedVisibilityState == Parameters.RequestedVisibilityState.SHOW ? 1f : 0f;

        ChangeState(State.FADING);
    }
}
