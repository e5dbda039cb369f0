/*
 * Base show/hide state machine for UI controls: Show and Hide either finish at once or start a
 * fade that Update advances each frame through ShowProgress until OnShowCompleted or
 * OnHideCompleted fires its event. Activation turns the GameObject on or off. Enabling is a
 * separate flag that becomes true only once a show has finished and is cleared when a hide begins.
 * A control with an owner container follows it: InitControl copies the owner's state, Show is
 * refused while the owner hides, and Activate inherits the owner's remaining fade-in time.
 * Subclasses hook in through the protected virtual Internal methods and ShowProgress.
 */
using UnityEngine;

public abstract class BaseControl : MonoBehaviour
{
	// event delegates
	public delegate void FadeCompleteHandler();
	
	// event
	public event FadeCompleteHandler OnShowCompleteEvent = delegate() {};
	public event FadeCompleteHandler OnHideCompleteEvent = delegate() {};

    /// <summary>
    /// SHOW and HIDE are settled states; the two in-progress states are the only ones UpdateFade
    /// advances.
    /// </summary>
    public enum VisibilityState
	{
		SHOW = 0,       // state doesn't change any more
		HIDE,           // state doesn't change any more
		SHOW_IN_PROGRESS,
		HIDE_IN_PROGRESS,
	};

    public BaseControlContainer owner;
    public bool temporaryDisabled;
    public bool lockLayer;

    protected bool _bGrayOuted;

    // show/hide effect
    private bool _enabled = true;
    /// <summary>
    /// False while this class has turned the GameObject off; Hide, Enable and the visual step of
    /// SetGrayedOut do nothing while it is false.
    /// </summary>
    private bool _active = true;
    /// <summary>
    /// Progress units per second, set to 1 / fadingTime, so a full 0-to-1 fade lasts fadingTime and
    /// a fade that starts from partial progress ends sooner.
    /// </summary>
    private float _fFadeSpeed = 1f;
    /// <summary>
    /// Current visibility from 0 (hidden) to 1 (shown); a reversed fade continues from this value
    /// rather than restarting.
    /// </summary>
    private float _fFadeProgress = 1f;
    protected VisibilityState _visibilityState = VisibilityState.SHOW;

    public bool IsEnabled()
    {
        return _enabled;
    }

    public bool IsActive()
    {
        return _active;
    }

    public virtual bool IsShow()
    {
        return _visibilityState == VisibilityState.SHOW;
    }

    public virtual bool IsHided()
    {
        return _visibilityState == VisibilityState.HIDE;
    }

    public virtual bool IsShowOrShowInProgress()
    {
        return _visibilityState == VisibilityState.SHOW || _visibilityState == VisibilityState.SHOW_IN_PROGRESS;
    }

    public virtual bool IsHideOrHideInProgress()
    {
        return _visibilityState == VisibilityState.HIDE || _visibilityState == VisibilityState.HIDE_IN_PROGRESS;
    }

    public VisibilityState GetVisibilityState()
    {
        return _visibilityState;
    }

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
        // Only clears the flag; the GameObject stays as it is, and TurnOnControl refuses to
        // reactivate it while temporaryDisabled is set.
        if (temporaryDisabled)
        {
            _active = false;
        }
    }

    /// <summary>
    /// Without an owner, bInitState sets enabled, active, GameObject state and settled visibility
    /// together; with an owner, all of these are copied from it and bInitState is ignored.
    /// </summary>
    public virtual void InitControl(bool bInitState = false)
    {
        if (owner != null)
        {
            _enabled = owner.IsEnabled();
            _active = owner.IsActive();
            gameObject.SetActive(_active);

            _visibilityState = owner.GetVisibilityState();
        }
        else
        {
            _enabled = bInitState;
            _active = bInitState;
            gameObject.SetActive(bInitState);

            if (bInitState)
            {
                _visibilityState = VisibilityState.SHOW;
            }
            else
            {
                _visibilityState = VisibilityState.HIDE;
            }
        }
    }

    protected virtual void OnDestroy()
    {
    }

    #region Show/Hide
    public void Show(float fadingTime = GuiManager.STANDARD_FADE_TIME)
    {
        if (_visibilityState == VisibilityState.SHOW)
        {
            return;
        }
        
        // An ongoing fade-in is kept if the requested one would finish no sooner; e.g. with 0.1 s
        // left, a request of 0.5 s returns, while a request of 0 or 0.05 s restarts at the faster
        // speed.
        if (_visibilityState == VisibilityState.SHOW_IN_PROGRESS)
        {
            if(fadingTime > 0f && fadingTime >= GetFadeTimeLeft())
            {
                return;
            }
        }
        
        // A child cannot start showing while its container is hiding or hidden.
        if (IsOwnerHideOrHideInProgress())
        {
            return;
        }

        TurnOnControl();        
        
        // A zero or negative time leaves the state unchanged here, and ShowInternal then completes
        // the show immediately.
        if (fadingTime > 0f)
        {
            _fFadeSpeed = 1f / fadingTime;
            
            _visibilityState = VisibilityState.SHOW_IN_PROGRESS;
        }

        ShowInternal(fadingTime);
    }

    protected virtual void ShowInternal(float fadingTime)
    {
        if (fadingTime < 0.000001f)
        {
            OnShowCompleted();
        }
    }

    protected virtual void OnShowCompleted()
    {
        ShowProgress(1f);

        _visibilityState = VisibilityState.SHOW;

        // Enabling happens only here, after the fade finishes, so the control does not take input
        // while fading in.
        Enable(true);

        OnShowCompleteEvent();
    }

    public void Hide(float fadingTime = GuiManager.STANDARD_FADE_TIME)
    {
        // Inactive controls are treated as already hidden.
        if (!IsActive())
        {
            return;
        }

        if (_visibilityState == VisibilityState.HIDE)
        {
            return;
        }

        if (_visibilityState == VisibilityState.HIDE_IN_PROGRESS)
        {
            if (fadingTime > 0f && fadingTime >= GetFadeTimeLeft())
            {
                return;
            }
        }
        
        // Disabled at the start of the hide, before any fade, so input stops at once.
        Enable(false);
        
        if (fadingTime > 0f)
        {
            _fFadeSpeed = 1f / fadingTime;

            _visibilityState = VisibilityState.HIDE_IN_PROGRESS;
        }

        HideInternal(fadingTime);
    }

    protected virtual void HideInternal(float fadingTime)
    {
        if (fadingTime < 0.000001f)
        {
            OnHideCompleted();
        }
    }

    protected virtual void OnHideCompleted()
    {
        ShowProgress(0f);

        _visibilityState = VisibilityState.HIDE;

        // Completing a hide also deactivates the control and its GameObject.
        Activate(false);

        OnHideCompleteEvent();
    }

    public void Activate(bool active)
    {
        if (active == IsActive())
        {
            return;
        }

        if (active)
        {
            // Activation is skipped entirely while the owner is inactive.
            if (IsOwnerActiveOrHaventOwner())
            {
                float fadeInTime = 0f;
                
                if (owner != null)
                {
                    // Matching the owner's remaining fade-in time makes the child finish fading
                    // together with it; otherwise fadeInTime stays 0 and the show completes at
                    // once.
                    if (owner.GetVisibilityState() == VisibilityState.SHOW_IN_PROGRESS)
                    {
                        fadeInTime = owner.GetFadeTimeLeft();                        
                    }
                }

                TurnOnControl();

                Show(fadeInTime);
            }
        }
        else
        {
            // Hide(0) completes any pending hide synchronously, firing OnHideCompleteEvent, before
            // the GameObject is switched off.
            Hide(0f);

            TurnOffControl();

        }
    }
    
    protected virtual void ActivateInternal(bool active)
    {
    }
    #endregion
    
    #region Enable/Disable
    public void Enable(bool bEnable)
    {
        // Calls on an inactive control are ignored, so the flag keeps its last value.
        if (!IsActive())
        {
            return;
        }

        _enabled = bEnable;
        EnableInternal(bEnable);
    }

    protected virtual void EnableInternal(bool bEnable)
    {
    }
    #endregion

    protected virtual void Update()
    {
		UpdateFade();
    }    
    
    private void UpdateFade()
    {
		// update fading
		if (_visibilityState == VisibilityState.SHOW_IN_PROGRESS)
		{
			float fShowProgress = _fFadeProgress;
			// Advances by the TimeMachine's deltaTimeReal scaled by the speed; e.g. speed 2 and a
			// 0.016 step add 0.032.
			fShowProgress += Singleton.TimeMachine.deltaTimeReal * _fFadeSpeed;
			if (fShowProgress < 1f)
			{
				ShowProgress(fShowProgress);
			}
			else
			{
                // Reaching or passing 1 snaps to the completed state instead of storing the
                // overshoot.
                OnShowCompleted();
			}
		}
		else if (_visibilityState == VisibilityState.HIDE_IN_PROGRESS)
		{
			float fShowProgress = _fFadeProgress;
			fShowProgress -= Singleton.TimeMachine.deltaTimeReal * _fFadeSpeed;
			if (fShowProgress > 0f)
			{
				ShowProgress(fShowProgress);
			}
			else
			{
                OnHideCompleted();
			}
		}
    }
    
    protected virtual void ShowProgress(float fShowProgress)
    {
        _fFadeProgress = fShowProgress;
    }
    
    private bool IsOwnerHideOrHideInProgress()
    {
        if(owner == null)
        {
            return false;
        }
        
        return owner.IsHideOrHideInProgress();
    }


    private bool IsOwnerActiveOrHaventOwner()
    {
        return owner == null || owner.IsActive();
    }

    public bool AreMyParentsEnabled()
    {
        // Walks the owner chain upward and fails on the first disabled ancestor; a control with no
        // owner counts as having enabled parents.
        BaseControlContainer curControl = this.owner;

        while (curControl != null)
        {
            if (!curControl.IsEnabled())
                return false;

            curControl = curControl.owner;
        }

        return true;
    }

    public float GetFadeTimeLeft()
    {
		// Distance of the progress from full visibility divided by speed; e.g. progress 0.25 at
		// speed 2 gives 0.75 / 2 = 0.375 s.
		return Mathf.Abs(1f - _fFadeProgress) / _fFadeSpeed;
    }
    
    // If SPRITE control will be gray-outed independent it's parent gray-outed flag, then parent gray-outed flag will be set TRUE
    public virtual void SetGrayedOut(bool bGrayOut)
    {
        _bGrayOuted = bGrayOut;
        // The flag is always stored, but the visual change through OnGrayedOut is applied only
        // while active.
        if (IsActive())
        {
            OnGrayedOut(_bGrayOuted);
        }
    }

    public virtual bool IsGrayedOut()
    {
        return _bGrayOuted;
    }

    // Do something when control gets / loses gray-outed
    public virtual void OnGrayedOut(bool bEnable)
    {
    }

    private void TurnOnControl()
    {
        // A temporarily disabled control is never switched on here, and _active is left unchanged.
        if (temporaryDisabled)
            return;

        _active = true;
        gameObject.SetActive(true);

        ActivateInternal(true);
    }

    private void TurnOffControl()
    {
        _active = false;
        gameObject.SetActive(false);

        ActivateInternal(false);
    }
}
