/*
 * Shows two letterbox bars at the top and bottom of the scene whose combined height is a requested
 * fraction of the scene height, animated linearly in response to ChangePercent events. Start
 * collapses the bars, reads the scene size, scales this object, puts the bar origins at the
 * top-left and bottom-left corners and registers the handler. Each event starts a lerp from the
 * fraction currently shown to the requested one. Update advances it every frame and returns to
 * IDLE once progress reaches 1.
 */
using UnityEngine;

public class LetterBox : MonoBehaviour
{
    public class ChangePercent
    {
        /// <summary>
        /// Fraction of the scene height to cover, split evenly between the two bars.
        /// </summary>
        public readonly float percent;
        public readonly float time;

        public ChangePercent (float percent, float time)
        {
            this.percent = percent;
            this.time = time;
        }
    }

    public enum State
    {
        IDLE, FADING
    }


    State _state = State.IDLE;

    public tk2dSlicedSprite spriteTop = null;
    public tk2dSlicedSprite spriteBottom = null;



    float _requestedPercent = 0f;
    float _requestedTime = 0f;
    float _fadingProgress = 0f;

    float _savedPercent = 0f;
    /// <summary>
    /// Fraction currently applied to the bars; the next request starts its lerp from here.
    /// </summary>
    float _currentPercent = 0f;


    Vector2 _sceneSize = Vector2.zero;
  

    void Start()
    {
        // _sceneSize is still zero at this point, so both bars get zero dimensions.
        SetHiddenScreenPercent(0f);

        _sceneSize = Usefull.Sprite.GetSceneSize();

        float sceneVirtualHeight = 1536;
        // 2.0 / 1536 gives a scale of about 0.0013 per sprite unit.
        float scale = 2.0f / sceneVirtualHeight;
        transform.localScale = new Vector3(scale, scale, 1.0f);

        Usefull.SetLocalPosition(spriteTop.transform, new Vector2(-_sceneSize.x / 2, _sceneSize.y / 2));
        Usefull.SetLocalPosition(spriteBottom.transform, new Vector2(-_sceneSize.x / 2, -_sceneSize.y / 2));

        Singleton.SiEventManager.RegisterEventHandler<ChangePercent>(OnChangeRequestedPercent);
    }

    void OnDestroy()
    {
        if (Singleton.IsValid)
            Singleton.SiEventManager.UnregisterEventHandler<ChangePercent>(OnChangeRequestedPercent);
    }

    void Update()
    {
        switch (_state)
        {
            case State.IDLE:
            break;
            case State.FADING:
            // Clamping to exactly 1 is what lets the equality check below end the fade.
            _fadingProgress += Singleton.TimeMachine.deltaTimeReal / _requestedTime;
            _fadingProgress = Mathf.Clamp01(_fadingProgress);

            _currentPercent = Mathf.Lerp(_savedPercent, _requestedPercent, MathUtils.Progress.Linear(_fadingProgress));
            SetHiddenScreenPercent(_currentPercent);

            if (_fadingProgress == 1f)
            {
                ChangeState(State.IDLE);
            }
            break;
        }
    }

    void OnChangeRequestedPercent(ChangePercent evt)
    {
        // Capturing the current fraction lets a request arriving mid-animation continue from the
        // bars' present height.
        _savedPercent = _currentPercent;

        _requestedPercent = evt.percent;
        _requestedTime = evt.time;
        _fadingProgress = 0f;
        ChangeState(State.FADING);
    }

    void ChangeState(State newState)
    { 
        _state = newState;
    }

    void SetHiddenScreenPercent(float percent)
    {
        // With a scene height of 1536 and a percent of 0.25, each bar is 192 tall, covering 384 in
        // total.
        float yLength = _sceneSize.y * percent / 2;
        spriteTop.dimensions = new Vector2(_sceneSize.x, yLength);
        spriteBottom.dimensions = new Vector2(_sceneSize.x, yLength);
    }
}
