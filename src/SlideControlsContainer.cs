/*
 * Scrolls a long list with a small pool of row controls. Only enough rows to cover the clipping
 * viewport plus two are created. A row that leaves one edge jumps to the other edge, and its ID
 * shifts by the pool size. Init lays out the pool and subscribes to the slide gesture on show;
 * Deinit moves the extra controls back and unsubscribes once hiding completes. Drags move the
 * content directly, and Update adds momentum after release plus, for vertical lists, a spring back
 * from past either end.
 */
using UnityEngine;

public class SlideControlsContainer : BaseControlContainer{

    public enum EScrollDirection
    {
        SCROLL_HORIZONTAL,
        SCROLL_VERTICAL
    };

    public EScrollDirection scrollDirection = EScrollDirection.SCROLL_VERTICAL;
    public Vector2 controlSize = new Vector2(0.0f, 0.0f);
    public GameObject buttonInstance;
    /// <summary>
    /// Space kept before the first row and after the last; counted in both the pool size and the
    /// scroll range.
    /// </summary>
    public float areaBeginMargin;
    public float areaEndMargin;
    public bool slideArea;
    [HideInInspector]
    public int slideAreaOffsetZ;

    /// <summary>
    /// Objects that scroll together with the rows; Deinit returns them to where they started.
    /// </summary>
    public GameObject[] additionalSlideControls;

    /// <summary>
    /// Fraction of the overshoot removed per frame by the vertical spring back. Example: offset -30
    /// moves back by 9.9, to -20.1.
    /// </summary>
    private const float SPRING_BACK_FORCE = 0.33f;
    /// <summary>
    /// Per-frame multiplier on momentum speed. Starting from 10, the speed falls below 1, and
    /// stops, after 76 frames.
    /// </summary>
    private const float AUTO_SLIDE_DAMPING = 0.97f;

    private GUIClippingViewport _clippingViewport;
    private int _iControlListSize;
    private float _fSlideSpeed;
    /// <summary>
    /// Scroll offset from the list start: 0 shows the first row and _fMaxPosition the last. Values
    /// outside that range mean the vertical list is overshooting.
    /// </summary>
    private float _fButtonsPosition;
    private float _fMaxPosition;
    private bool _bAutoSlide;
    private bool _bUserIsSliding;

    public BaseSlideControl[] slideButtons { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        _clippingViewport = gameObject.GetComponent<GUIClippingViewport>();

        int iButtonsInViewport = 0;

        if (_clippingViewport != null)
        {
            if (scrollDirection == EScrollDirection.SCROLL_VERTICAL)
            {
                // Pool size is the viewport length plus both margins, divided by the row size,
                // plus two so the area stays covered while a row wraps. Example: height 400, no
                // margins, rows of 100 gives 6. Without a GUIClippingViewport the pool is empty.
                iButtonsInViewport = Mathf.FloorToInt((_clippingViewport.localTopLeft.y - _clippingViewport.localBottomRight.y + areaBeginMargin + areaEndMargin) / controlSize.y) + 2;
            }
            else
            {
                iButtonsInViewport = Mathf.FloorToInt((_clippingViewport.localBottomRight.x - _clippingViewport.localTopLeft.x + areaBeginMargin + areaEndMargin) / controlSize.x) + 2;
            }
        }

        slideButtons = new BaseSlideControl[iButtonsInViewport];

        for (int i = 0; i < slideButtons.Length; ++i)
        {
            GameObject Instance = (GameObject)Instantiate(buttonInstance);
            Instance.transform.parent = gameObject.transform;
            Instance.transform.localScale = buttonInstance.transform.localScale;
            Instance.name = buttonInstance.name + "_" + i;

            BaseControl control = Instance.GetComponent<BaseControl>();
            AddControlToParent(control);

            control.InitControl(false);

            slideButtons[i] = Instance.GetComponent<BaseSlideControl>();
        }
    }

    protected override void Start()
    {
        base.Start();

        for (int i = 0; i < slideButtons.Length; ++i)
        {
                // Runs after base.Start and resets each pooled row to unit scale, replacing the
                // template scale copied in Awake.
                slideButtons[i].transform.localScale = Vector3.one;
        }
    }

    protected override void OnDestroy()
    {
        Singleton.InputHandler.SlideGesture.OnGestureSlide -= OnSlideGesture;

        for (int i = 0; i < slideButtons.Length; ++i)
        {
            Destroy(slideButtons[i]);
        }

        base.OnDestroy();
    }

    protected override void ShowInternal(float fadingTime)
    {
        base.ShowInternal(fadingTime);

        // Layout and subscription happen on every show, so a count stored while the list was
        // hidden takes effect here.
        Init();
    }

    protected override void OnHideCompleted()
    {
        Deinit();
        base.OnHideCompleted();
    }

    public void SetSlideControlsListCount(int iCount)
    {
        // While the list is shown, the pool is torn down and rebuilt from the top for the new
        // count. While it is hidden, only the count is stored for the next Init.
        if (!IsHided())
        {
            Deinit();
        }

        _iControlListSize = iCount;

        if (!IsHided())
        {
            Init();
        }
    }

    private void Init()
    {
        if (_clippingViewport == null)
        {
            return;
        }

        for (int i = 0; i < slideButtons.Length; ++i)
        {
            if (scrollDirection == EScrollDirection.SCROLL_VERTICAL)
            {
                float fMargin = (controlSize.y / 2) + areaBeginMargin;
                // Rows start half a row plus the begin margin in from the leading edge. Example:
                // top 200, rows of 100, margin 10 puts row 0 at 140 and row 1 at 40.
                Usefull.SetLocalPosition(slideButtons[i].gameObject, new Vector3(slideButtons[i].transform.localPosition.x, _clippingViewport.localTopLeft.y - (i * controlSize.y) - fMargin));
            }
            else
            {
                float fMargin = (controlSize.x / 2) + areaBeginMargin;
                Usefull.SetLocalPosition(slideButtons[i].gameObject, new Vector3(_clippingViewport.localTopLeft.x + (i * controlSize.x) + fMargin, slideButtons[i].transform.localPosition.y));
            }

            if (i < _iControlListSize)
            {
                slideButtons[i].Valid = true;
            }
            else
            {
                slideButtons[i].Valid = false;
            }

            slideButtons[i].ID = i;
        }

        _fButtonsPosition = 0;
        _fSlideSpeed = 0;
        _bAutoSlide = false;
        _bUserIsSliding = false;

        if (scrollDirection == EScrollDirection.SCROLL_VERTICAL)
        {
            // Scroll range is the content length beyond the viewport, plus both margins, floored
            // at 0 for short lists. Example: 10 rows of 100 in a 400 viewport with no margins
            // gives 600.
            _fMaxPosition = (_iControlListSize * controlSize.y) - (_clippingViewport.localTopLeft.y - _clippingViewport.localBottomRight.y) + areaBeginMargin + areaEndMargin;
        }
        else
        {
            _fMaxPosition = (_iControlListSize * controlSize.x) - (_clippingViewport.localBottomRight.x - _clippingViewport.localTopLeft.x) + areaBeginMargin + areaEndMargin;
        }

        if (_fMaxPosition < 0)
        {
            _fMaxPosition = 0;
        }

        // On the SetSlideControlsListCount path, Deinit unsubscribes before Init runs again, so
        // the handler is not added twice.
        Singleton.InputHandler.SlideGesture.OnGestureSlide += OnSlideGesture;
    }

    private void Deinit()
    {
        _iControlListSize = 0;
        if (scrollDirection == EScrollDirection.SCROLL_VERTICAL)
        {
            for (int i = 0; i < additionalSlideControls.Length; ++i)
            {
                // The extra controls were shifted by the whole scroll, so this move undoes it. The
                // sign differs by direction because vertical moves subtract from the offset while
                // horizontal moves add to it.
                Usefull.MoveLocalPosition(additionalSlideControls[i].gameObject, 0, -_fButtonsPosition);
            }
        }
        else
        {
            for (int i = 0; i < additionalSlideControls.Length; ++i)
            {
                Usefull.MoveLocalPosition(additionalSlideControls[i].gameObject, _fButtonsPosition, 0);
            }
        }

        Singleton.InputHandler.SlideGesture.OnGestureSlide -= OnSlideGesture;
    }

    private void OnSlideGesture(ref Gestures.Slide.GestureSlideDesc slideDescription)
    {
        // Only slides whose selected object has a GUIWidgetInput with gestureCollider set will
        // scroll the list.
        if (slideDescription.selectedObject == null)
        {
            return;
        }

        if (slideDescription.selectedObject.GetComponent<GUIWidgetInput>() == null)
        {
            return;
        }

        if (slideDescription.selectedObject.GetComponent<GUIWidgetInput>().gestureCollider == false)
        {
            return;
        }

        if (slideDescription.slidePhase == Gestures.Slide.SlidePhase.SLIDE_BEGAN)
        {
            _bAutoSlide = false;
            _bUserIsSliding = true;
        }
        else if (slideDescription.slidePhase == Gestures.Slide.SlidePhase.SLIDE_MOVED)
        {
            _bAutoSlide = false;
            _bUserIsSliding = true;
            if (scrollDirection == EScrollDirection.SCROLL_VERTICAL)
            {
                // The pixel delta is converted to scene units by the scene-to-screen ratio and the
                // device scale, then negated. The result is applied now and also kept as the speed
                // for momentum after release.
                _fSlideSpeed = 0 - (slideDescription.screenPositionDelta.y * Usefull.Sprite.GetSceneSize().y / Screen.height) / GetCurrentDeviceGlobalScaleMultiplier();
                SlideButtonsVerticaly(_fSlideSpeed);
            }
            else
            {
                _fSlideSpeed = 0 - (slideDescription.screenPositionDelta.x * Usefull.Sprite.GetSceneSize().x / Screen.width) / GetCurrentDeviceGlobalScaleMultiplier();
                SlideButtonsHorizontaly(_fSlideSpeed);
            }
        }
        else if (slideDescription.slidePhase == Gestures.Slide.SlidePhase.SLIDE_ENDED)
        {
            _bAutoSlide = true;
            _bUserIsSliding = false;
        }

        return;
    }

    private float SlideButtonsVerticaly(float fMoveY)
    {
        // Moves under 0.01 are dropped and report 0; this also ends the spring back once its steps
        // get that small.
        if (Mathf.Abs(fMoveY) < 0.01f)
        {
            return 0;
        }

        // Past either end, the move shrinks in proportion to the current overshoot relative to
        // half the viewport. Example: viewport 400 and offset -50 scale a move to 75%; at 200 of
        // overshoot, further moves stop.
        if (fMoveY > 0 && _fButtonsPosition - fMoveY < 0)
        {
            float fPower = -_fButtonsPosition / ((_clippingViewport.localTopLeft.y - _clippingViewport.localBottomRight.y) * 0.5f);
            fPower = Mathf.Clamp01(fPower);
            fMoveY *= (1 - fPower);
        }
        else if (fMoveY < 0 && _fButtonsPosition - fMoveY > _fMaxPosition)
        {
            float fPower = (_fButtonsPosition - _fMaxPosition) / ((_clippingViewport.localTopLeft.y - _clippingViewport.localBottomRight.y) * 0.5f);
            fPower = Mathf.Clamp01(fPower);
            fMoveY *= (1 - fPower);
        }

        _fButtonsPosition -= fMoveY;

        float fTopMargin = _clippingViewport.localTopLeft.y + (controlSize.y / 2.0f);
        float fBottomMargin = _clippingViewport.localBottomRight.y - (controlSize.y / 2.0f);

        for (int i = 0; i < slideButtons.Length; ++i)
        {
            Usefull.MoveLocalPosition(slideButtons[i].gameObject, 0, -fMoveY);

            // A row pushed more than half a row past the top jumps down by the whole pool, and its
            // ID rises by the pool size. Example: with 6 rows of 100, row ID 0 moves down 600 and
            // becomes ID 6. The bottom edge mirrors this.
            if (fMoveY < 0)
            {
                if (slideButtons[i].transform.localPosition.y > fTopMargin)
                {
                    Usefull.MoveLocalPosition(slideButtons[i].gameObject, 0, -controlSize.y * slideButtons.Length);
                    slideButtons[i].ID = slideButtons[i].ID + slideButtons.Length;
                }
            }
            else if (fMoveY > 0)
            {
                if (slideButtons[i].transform.localPosition.y < fBottomMargin)
                {
                    Usefull.MoveLocalPosition(slideButtons[i].gameObject, 0, controlSize.y * slideButtons.Length);
                    slideButtons[i].ID = slideButtons[i].ID - slideButtons.Length;
                }
            }
        }

        for (int i = 0; i < additionalSlideControls.Length; ++i)
        {
            Usefull.MoveLocalPosition(additionalSlideControls[i].gameObject, 0, -fMoveY);
        }

        return fMoveY;
    }

    private float SlideButtonsHorizontaly(float fMoveX)
    {
        if (Mathf.Abs(fMoveX) < 0.01f)
        {
            return 0;
        }

        // Horizontal lists have no rubber band: the move is cut at either end and momentum stops
        // there.
        if (_fButtonsPosition + fMoveX < 0)
        {
            fMoveX = -_fButtonsPosition;
            _fButtonsPosition = 0;
            _bAutoSlide = false;
            _fSlideSpeed = 0;
        }
        else if (_fButtonsPosition + fMoveX > _fMaxPosition)
        {
            fMoveX = _fMaxPosition - _fButtonsPosition;
            _fButtonsPosition = _fMaxPosition;
            _bAutoSlide = false;
            _fSlideSpeed = 0;
        }
        else
        {
            _fButtonsPosition += fMoveX;
        }

        float fLeftMargin = _clippingViewport.localTopLeft.x - (controlSize.x / 2.0f);
        float fRightMargin = _clippingViewport.localBottomRight.x + (controlSize.x / 2.0f);

        for (int i = 0; i < slideButtons.Length; ++i)
        {
            Usefull.MoveLocalPosition(slideButtons[i].gameObject, -fMoveX, 0);

            // Rows leaving past the left edge wrap to the right end with their IDs raised by the
            // pool size; rows leaving past the right edge wrap the other way.
            if (fMoveX > 0)
            {
                if (slideButtons[i].transform.localPosition.x < fLeftMargin)
                {
                    Usefull.MoveLocalPosition(slideButtons[i].gameObject, controlSize.x * slideButtons.Length, 0);
                    slideButtons[i].ID = slideButtons[i].ID + slideButtons.Length;
                }
            }
            else if (fMoveX < 0)
            {
                if (slideButtons[i].transform.localPosition.x > fRightMargin)
                {
                    Usefull.MoveLocalPosition(slideButtons[i].gameObject, -controlSize.x * slideButtons.Length, 0);
                    slideButtons[i].ID = slideButtons[i].ID - slideButtons.Length;
                }
            }
        }

        for (int i = 0; i < additionalSlideControls.Length; ++i)
        {
            Usefull.MoveLocalPosition(additionalSlideControls[i].gameObject, -fMoveX, 0);
        }

        return fMoveX;
    }

    protected override void Update()
    {
        base.Update();

        // While a finger is on the list, only the gesture handler moves it.
        if (!_bUserIsSliding)
        {
            float fSpingSlideBackY = 0;
            {
                if (scrollDirection == EScrollDirection.SCROLL_VERTICAL)
                {
                    if (_fButtonsPosition < 0)
                    {
                        // The spring back pulls a third of the overshoot back each frame.
                        fSpingSlideBackY = _fButtonsPosition * SPRING_BACK_FORCE;
                        SlideButtonsVerticaly(fSpingSlideBackY);
                    }
                    else if (_fButtonsPosition > _fMaxPosition)
                    {
                        fSpingSlideBackY = (_fButtonsPosition - _fMaxPosition) * SPRING_BACK_FORCE;
                        SlideButtonsVerticaly(fSpingSlideBackY);
                    }
                }
            }

            // Momentum runs only in frames with no spring back. It decays by the damping factor
            // and stops once its magnitude falls below 1.
            if (_bAutoSlide && fSpingSlideBackY == 0)
            {
                if (Mathf.Abs(_fSlideSpeed) < 1)
                {
                    _bAutoSlide = false;
                    _fSlideSpeed = 0;
                }
                else
                {
                    //damping
                    _fSlideSpeed *= AUTO_SLIDE_DAMPING;

                    if (scrollDirection == EScrollDirection.SCROLL_VERTICAL)
                    {
                        SlideButtonsVerticaly(_fSlideSpeed);
                    }
                    else
                    {
                        SlideButtonsHorizontaly(_fSlideSpeed);
                    }
                }
            }
        }
    }
}
