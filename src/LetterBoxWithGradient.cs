/*
 * Variant of the letterbox in which each bar has a gradient strip of gradientHeight along its
 * inner edge, with the animation eased by an inspector AnimationCurve. Awake reads the scene size,
 * places the bar origins at the top-left and bottom-left corners and registers for ChangePercent
 * events. An event with a positive time starts a fade from the current fraction. A zero or
 * negative time applies the change at once. SetHiddenScreenPercent sizes the solid bars and places
 * the gradients next to them every time the fraction changes.
 */
using UnityEngine;

public class LetterBoxWithGradient : MonoBehaviour
{
    public class ChangePercent
    {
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
    /// <summary>
    /// Maps fade progress from 0 to 1 to the lerp factor; it is evaluated on every fading frame and
    /// on immediate changes, so it must be assigned.
    /// </summary>
    public AnimationCurve animationCurve;

    public tk2dSlicedSprite spriteTop = null;
    public tk2dSlicedSprite spriteBottom = null;
    public tk2dSlicedSprite gradientTop = null;
    public tk2dSlicedSprite gradientBottom = null;


    float _requestedPercent = 0f;
    float _requestedTime = 0f;
    float _fadingProgress = 0f;

    float _savedPercent = 0f;
    float _currentPercent = 0f;

    /// <summary>
    /// Height of each gradient strip in scene units. It is also subtracted from the solid bar while
    /// the fraction is below 1.
    /// </summary>
    public float gradientHeight = 50f;

    Vector2 _sceneSize = Vector2.zero;


    void Awake()
    {
        // Running setup in Awake registers the handler before any Start method runs, so early
        // events are received.
        Init();
    }

    void Init()
    {
        _sceneSize = Usefull.Sprite.GetSceneSize();
        Usefull.SetLocalPosition(spriteTop.transform, new Vector2(-_sceneSize.x / 2, _sceneSize.y / 2));
        Usefull.SetLocalPosition(spriteBottom.transform, new Vector2(-_sceneSize.x / 2, -_sceneSize.y / 2));

        Singleton.SiEventManager.RegisterEventHandler<ChangePercent>(OnChangePercent);
    }

    void OnDestroy()
    {
        if (Singleton.IsValid)
            Singleton.SiEventManager.UnregisterEventHandler<ChangePercent>(OnChangePercent);
    }

    void Update()
    {
        switch (_state)
        {
            case State.IDLE:
            break;
            case State.FADING:
            _fadingProgress += Singleton.TimeMachine.deltaTimeReal / _requestedTime;
            _fadingProgress = Mathf.Clamp01(_fadingProgress);

            _currentPercent = Mathf.Lerp(_savedPercent, _requestedPercent, animationCurve.Evaluate(_fadingProgress));

            SetHiddenScreenPercent(_currentPercent);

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

    void OnChangePercent(ChangePercent evt)
    {
        // Only a positive time enters FADING, which keeps Update from dividing progress by zero or
        // by a negative time.
        if (evt.time > 0f)
        {
            _savedPercent = _currentPercent;

            _requestedPercent = evt.percent;
            _requestedTime = evt.time;
            _fadingProgress = 0f;
            ChangeState(State.FADING);
        }
        else
        {
            // The raw fraction is stored as current, so a later fade starts from it, while the
            // bars are drawn at the curve's value for that fraction.
            _currentPercent = evt.percent;

            SetHiddenScreenPercent(animationCurve.Evaluate(_currentPercent));
            ChangeState(State.IDLE);
        }

    }


    void SetHiddenScreenPercent(float percent)
    {
        // The gradient eats into the solid bar by gradientHeight × (1 − percent). With a height of
        // 1536 and a gradient of 50: percent 0.5 gives 384 − 25 = 359, and percent 1 gives 768.
        float yLength = _sceneSize.y * percent / 2 - gradientHeight * (1 - percent);
        // At percent 0 the raw length is −50, so the clamp keeps the bars at zero height.
        yLength = Mathf.Clamp(yLength, 0, float.MaxValue);
        spriteTop.dimensions = new Vector2(_sceneSize.x, yLength);
        spriteBottom.dimensions = new Vector2(_sceneSize.x, yLength);

        gradientTop.dimensions = new Vector2(_sceneSize.x, gradientHeight);
        gradientBottom.dimensions = new Vector2(_sceneSize.x, gradientHeight);
        // With the same numbers, percent 0.5 puts the top gradient at 768 − 359 + 25 = 434.
        // Percent 0 puts it at 818, 50 above the top edge, and percent 1 puts it at 0.
        Usefull.SetLocalPosition(gradientTop.transform, new Vector2(-_sceneSize.x / 2, _sceneSize.y / 2 - yLength - gradientHeight * (percent - 1)));
        Usefull.SetLocalPosition(gradientBottom.transform, new Vector2(-_sceneSize.x / 2, -_sceneSize.y / 2 + yLength + gradientHeight * (percent - 1)));
    }
}
