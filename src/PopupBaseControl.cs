/*
 * Frames a popup window and lets the player close it by tapping outside it. InitWindowBaseControls
 * sizes the background from windowSize, or from the scene size when autoFitToScreen is set. It
 * stretches the top banner and the main background parts to match, then sizes four edge colliders
 * to cover the scene around the background. A release on an edge collider, a close-button click or
 * the Escape key raises OnUserClosePopupEvent. ToggleInternalColliders enables the colliders and
 * attaches or detaches their press handlers, and _bCollidersEnable stops repeated calls from
 * attaching twice. Showing enables them; hide completion and destroy disable them.
 */
using UnityEngine;

#region ========================== POPUP WIDNOWS CONTROLS OWNERS ==========================

public class PopupBaseControl : BaseControlContainer
{
    #region ========================== EVENTS ==========================

    /// <summary>
    /// Starts with an empty delegate, so Invoke does not throw NullReferenceException when nothing
    /// has subscribed.
    /// </summary>
    public event UserClosePopupHendler OnUserClosePopupEvent = delegate { };

    #endregion

    #region ========================== PARAM FIELDS ==========================

    /// <summary>
    /// When true, InitWindowBaseControls overwrites windowSize with the scene size, so the edge
    /// colliders' computed width and height come out as zero.
    /// </summary>
    public bool autoFitToScreen;
    /// <summary>
    /// Background width and height in scene units; SetBackgroundSize also writes it.
    /// </summary>
    public Vector2 windowSize = new Vector2(1600, 1000);
    /// <summary>
    /// Grows the main background upward by this amount, under the top banner, while its bottom edge
    /// stays at the background's bottom: the height grows by E and the centre rises by E/2.
    /// </summary>
    public float extendMainPopupBackgroundHeight;
    public GameObject popupBackground;
    public Color TopWindowBannerColor = Color.white;

    #endregion

    #region ========================== LINKS FIELDS ==========================

    public GameObject topWindowBanner;
    public GameObject mainPopupBackgroundContainer;
    public GameObject popupLabel;
    public GameObject popupCloseButton;
    public GameObject colliderLeft;
    public GameObject colliderRight;
    public GameObject colliderTop;
    public GameObject colliderBottom;

    #endregion

    #region ========================== PRIVATE FIELDS ==========================

    /// <summary>
    /// Last state applied by ToggleInternalColliders, so a repeated call with the same value
    /// returns early instead of subscribing OnColliderPress a second time.
    /// </summary>
    private bool _bCollidersEnable = false;

    #endregion

    #region ========================== MONOBEHAVIOUR CALLS ==========================

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        // Only logs: each blocker whose GUIWidgetInput has blockGestures off is reported with the
        // parent's name, and nothing is changed.
        if (GetComponent<GUIWidgetInput>() != null && GetComponent<GUIWidgetInput>().blockGestures == false)
        {
            Debug.LogWarning("============== GUI WIDGET INPUT wrong param ============= Owner:" + gameObject.transform.parent.name);
        }

        if (colliderLeft != null && colliderLeft.GetComponent<GUIWidgetInput>().blockGestures == false)
        {
            Debug.LogWarning("============== GUI WIDGET INPUT wrong param ============= Owner:" + gameObject.transform.parent.name);
        }

        if (colliderRight != null && colliderRight.GetComponent<GUIWidgetInput>().blockGestures == false)
        {
            Debug.LogWarning("============== GUI WIDGET INPUT wrong param ============= Owner:" + gameObject.transform.parent.name);
        }

        if (colliderTop != null && colliderTop.GetComponent<GUIWidgetInput>().blockGestures == false)
        {
            Debug.LogWarning("============== GUI WIDGET INPUT wrong param ============= Owner:" + gameObject.transform.parent.name);
        }

        if (colliderBottom != null && colliderBottom.GetComponent<GUIWidgetInput>().blockGestures == false)
        {
            Debug.LogWarning("============== GUI WIDGET INPUT wrong param ============= Owner:" + gameObject.transform.parent.name);
        }
    }

    #endregion

    #region ========================== POPUP BASE CONTROL INITIALIZATION ==========================

    /// <summary>
    /// Lays out the frame from windowSize and sizes the edge colliders to fill the scene around the
    /// background. Enables the colliders and attaches their press handlers if they are not already.
    /// </summary>
    public void InitWindowBaseControls()
    {
        if (popupBackground != null)
        {
            if (autoFitToScreen == true)
            {
                // Because windowSize is replaced here, a size given to SetBackgroundSize is
                // overwritten again by the scene size for as long as autoFitToScreen stays true.
                windowSize = Usefull.Sprite.GetSceneSize();
            }

            popupBackground.GetComponent<tk2dSlicedSprite>().dimensions = windowSize;

            float topWindowHeight = 0;

            if (topWindowBanner != null)
            {
                tk2dSlicedSprite topBanner = topWindowBanner.GetComponent<BaseControlContainer>().GetChildByName("topWindowBackground").GetComponent<tk2dSlicedSprite>();
                BaseGraphicControl topGradient = topWindowBanner.GetComponent<BaseControlContainer>().GetChildByName("topWindowGradient").GetComponent<BaseGraphicControl>();
                GameObject topGradientBackground = topWindowBanner.GetComponent<BaseControlContainer>().GetChildByName("topWindowGradientBackground");

                topGradient.SetColor(TopWindowBannerColor, true, true, false);

                Vector3 vPos = popupBackground.transform.localPosition;
                // Puts the banner's top edge on the background's top edge. With H 1000 and a
                // banner 200 tall, the centre offset is +400, so the banner spans 300..500.
                vPos += new Vector3(0, (windowSize.y - topBanner.dimensions.y) / 2.0f, 0);
                vPos.z = 0.0f;
                Usefull.SetLocalPosition(topWindowBanner, vPos);

                Usefull.Sprite.ChangeSlicedSpriteWidth(topBanner.gameObject, windowSize.x);
                Usefull.Sprite.ChangeSlicedSpriteWidth(topGradient.gameObject, windowSize.x);
                Usefull.Sprite.ChangeSlicedSpriteWidth(topGradientBackground, windowSize.x);

                topWindowHeight = topBanner.dimensions.y;
            }

            if (mainPopupBackgroundContainer != null)
            {
                GameObject mainPopupBackground = mainPopupBackgroundContainer.GetComponent<BaseControlContainer>().GetChildByName("mainPopupBackground");
                GameObject mainPopupBackgroundStones = mainPopupBackgroundContainer.GetComponent<BaseControlContainer>().GetChildByName("mainPopupBackgroundStones");
                GameObject mainPopupBackgroundGradient = mainPopupBackgroundContainer.GetComponent<BaseControlContainer>().GetChildByName("mainPopupBackgroundGradient");

                // The body fills what the banner leaves. With H 1000, banner 200 and extend 0, the
                // height is 800 and the centre sits 100 below the background centre. The body
                // therefore spans -500..300 and meets the banner's bottom.
                float fMainPopupBackgroundHeight = windowSize.y - topWindowHeight + extendMainPopupBackgroundHeight;

                Vector3 vPos = popupBackground.transform.localPosition;
                vPos -= new Vector3(0, ((topWindowHeight / 2.0f) - extendMainPopupBackgroundHeight / 2.0f));
                vPos.z = 0.0f;
                Usefull.SetLocalPosition(mainPopupBackgroundContainer, vPos);
                Usefull.Sprite.ChangeSlicedSpriteHeight(mainPopupBackground, fMainPopupBackgroundHeight);
                // The stones tile and the gradient get half the body height; the stones also get
                // half the width further down.
                Usefull.Sprite.ChangeTiledSpriteHeight(mainPopupBackgroundStones, fMainPopupBackgroundHeight / 2.0f);
                Usefull.Sprite.ChangeSlicedSpriteHeight(mainPopupBackgroundGradient, fMainPopupBackgroundHeight / 2.0f);

                Vector3 vPos2 = mainPopupBackground.transform.localPosition;
                // Drops the gradient's centre a quarter of the body height below the body's
                // centre, so the half-height gradient covers the lower half. For a body 800 tall,
                // the gradient is 400 tall, centred 200 down, and spans -400..0 relative to the
                // body.
                vPos2 -= new Vector3(0, mainPopupBackground.GetComponent<tk2dSlicedSprite>().dimensions.y / 4.0f);
                vPos2.z = 0.0f;
                Usefull.SetLocalPosition(mainPopupBackgroundGradient, vPos2);

                Usefull.Sprite.ChangeSlicedSpriteWidth(mainPopupBackground, windowSize.x);
                Usefull.Sprite.ChangeTiledSpriteWidth(mainPopupBackgroundStones, windowSize.x / 2.0f);
                Usefull.Sprite.ChangeSlicedSpriteWidth(mainPopupBackgroundGradient, windowSize.x);
            }

            // Read back from the sprite; it equals windowSize here because the sprite was just set
            // from it.
            Vector2 v2BackgroundDimensions = popupBackground.GetComponent<tk2dSlicedSprite>().dimensions;

            if (popupCloseButton != null)
            {
                popupCloseButton.GetComponent<GUIWidgetInput>().onClick += OnCloseButtonClick;
            }

            Vector2 v2SceneSize = Usefull.Sprite.GetSceneSize();

            Vector2 v2Collider4Size = v2SceneSize;

            // The popup's own collider covers exactly the background rectangle, and the four edge
            // colliders below cover the rest of the scene.
            if (gameObject.GetComponent<BoxCollider2D>() != null)
            {
                gameObject.GetComponent<BoxCollider2D>().size = new Vector3(v2BackgroundDimensions.x, v2BackgroundDimensions.y);
            }

            if (colliderLeft != null)
            {
                // Each side strip is half the leftover width. With scene width 2048 and background
                // width 1600 the strip is 224 wide, offset -(800 + 112) = -912, so it spans
                // -1024..-800. It is full scene height, so it overlaps the top and bottom strips
                // at the corners.
                float fColliderWidth = v2Collider4Size.x / 2.0f - v2BackgroundDimensions.x / 2.0f;

                if (colliderLeft.GetComponent<BoxCollider2D>() != null)
                {
                    colliderLeft.GetComponent<BoxCollider2D>().offset = new Vector2((-v2BackgroundDimensions.x / 2.0f - fColliderWidth / 2.0f), 0.0f);
                    colliderLeft.GetComponent<BoxCollider2D>().size = new Vector3(fColliderWidth, v2Collider4Size.y);
                }
            }

            if (colliderRight != null)
            {
                float fColliderWidth = v2Collider4Size.x / 2.0f - v2BackgroundDimensions.x / 2.0f;

                if (colliderRight.GetComponent<BoxCollider2D>() != null)
                {
                    colliderRight.GetComponent<BoxCollider2D>().offset = new Vector2((v2BackgroundDimensions.x / 2.0f + fColliderWidth / 2.0f), 0.0f);
                    colliderRight.GetComponent<BoxCollider2D>().size = new Vector3(fColliderWidth, v2Collider4Size.y);
                }
            }

            if (colliderTop != null)
            {
                // With scene height 1536 and background height 1000 the strip is 268 tall and
                // centred at 500 + 134 = 634, so it spans 500..768 across the full scene width.
                float fColliderHeight = v2Collider4Size.y / 2.0f - v2BackgroundDimensions.y / 2.0f;

                if (colliderTop.GetComponent<BoxCollider2D>() != null)
                {
                    colliderTop.GetComponent<BoxCollider2D>().offset = new Vector2(0.0f, (v2BackgroundDimensions.y / 2.0f + fColliderHeight / 2.0f));
                    colliderTop.GetComponent<BoxCollider2D>().size = new Vector3(v2Collider4Size.x, fColliderHeight);
                }
            }

            if (colliderBottom != null)
            {
                float fColliderHeight = v2Collider4Size.y / 2.0f - v2BackgroundDimensions.y / 2.0f;

                if (colliderBottom.GetComponent<BoxCollider2D>() != null)
                {
                    colliderBottom.GetComponent<BoxCollider2D>().offset = new Vector2(0.0f, (-v2BackgroundDimensions.y / 2.0f - fColliderHeight / 2.0f));
                    colliderBottom.GetComponent<BoxCollider2D>().size = new Vector3(v2Collider4Size.x, fColliderHeight);
                }
            }
        }
        else if (gameObject.GetComponent<BoxCollider2D>() != null)
        {
            // With no background, the popup's own collider covers the whole scene.
            Vector2 v2SceneSize = Usefull.Sprite.GetSceneSize();

            gameObject.GetComponent<BoxCollider2D>().size = new Vector3(v2SceneSize.x, v2SceneSize.y);
        }

        // SetBackgroundSize also reaches this call when it lays the frame out again; the early
        // return in ToggleInternalColliders keeps press handlers from being added twice.
        ToggleInternalColliders(true);
    }

    #endregion

    #region ========================== CLOSE BUTTON ==========================

    public void RefreshCloseButton()
    {
        if (popupCloseButton != null)
        {
        }
    }

    #endregion

    #region ========================== ON SHOW & ON DESTROY ==========================

    protected override void ShowInternal(float fadingTime)
    {
        base.ShowInternal(fadingTime);

        // Turns the colliders back on after an earlier hide turned them off.
        ToggleInternalColliders(true);
    }

    protected override void OnHideCompleted()
    {
        // Turned off before the base completion runs, so a hidden popup no longer catches taps and
        // no longer holds press handlers on its edge colliders.
        ToggleInternalColliders(false);

        base.OnHideCompleted();
    }

    protected override void OnDestroy()
    {
        if (popupCloseButton != null)
        {
            GUIWidgetInput closeButtonCollider = popupCloseButton.GetComponent<GUIWidgetInput>();

            if (closeButtonCollider != null)
            {
                closeButtonCollider.onClick -= OnCloseButtonClick;
            }
        }

        // Removes OnColliderPress from each edge collider and disables the colliders.
        ToggleInternalColliders(false);
    }

    #endregion

    #region ========================== WINDOW CLOSE FUNCTIONS ==========================

    public delegate void UserClosePopupHendler();

    protected virtual void OnCloseButtonClick(GameObject button)
    {
        // Nothing is raised while the control is disabled.
        if (IsEnabled() == false)
        {
            return;
        }

        OnUserClosePopupEvent.Invoke();
    }

    protected virtual void OnColliderPress(GUIWidgetInput.PressDesc pressDesc)
    {
        if (IsEnabled() == false)
        {
            return;
        }

        // Only the RELEASE phase closes, so one tap raises the event once, not on both press and
        // release.
        if (pressDesc.pressState == GUIWidgetInput.PressDesc.PressState.RELEASE)
        {
            OnUserClosePopupEvent.Invoke();
        }
    }

    #endregion

    #region ========================== ESCAPE OR BACKSPACE BUTTON ==========================

    protected override void Update()
    {
        base.Update();

        // A popup with no top collider ignores Escape, as it does while disabled or while a
        // tutorial runs.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (IsEnabled() == false)
            {
                return;
            }

            if (colliderTop == null)
            {
                return;
            }

            if (Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress() == true)
            {
                return;
            }

            // When popups are stacked, only the one whose owner is the current popup reacts, so
            // one key press closes one popup; with no owner this check is skipped.
            if (owner != null && owner.gameObject != Singleton.GuiManager.Popups.currentPopup.gameObject)
            {
                return;
            }

            OnUserClosePopupEvent.Invoke();
        }
    }
    #endregion

    #region ========================== COLLIDERS ==========================
    /// <summary>
    /// Sets the given state rather than flipping it, and does nothing when that state is already
    /// applied.
    /// </summary>
    protected void ToggleInternalColliders(bool bEnable)
    {
        if (bEnable == _bCollidersEnable)
        {
            return;
        }

        if (GetComponent<BoxCollider2D>() != null)
        {
            GetComponent<BoxCollider2D>().enabled = bEnable;
        }

        if (colliderLeft != null)
        {
            if (colliderLeft.GetComponent<BoxCollider2D>() != null)
            {
                colliderLeft.GetComponent<BoxCollider2D>().enabled = bEnable;
            }

            if (bEnable == true)
            {
                // A GUIWidgetInput is expected on each assigned edge collider; the handler is
                // attached even when no BoxCollider2D is present.
                colliderLeft.GetComponent<GUIWidgetInput>().onPress += OnColliderPress;
            }
            else
            {
                colliderLeft.GetComponent<GUIWidgetInput>().onPress -= OnColliderPress;
            }
        }

        if (colliderRight != null)
        {
            if (colliderRight.GetComponent<BoxCollider2D>() != null)
            {
                colliderRight.GetComponent<BoxCollider2D>().enabled = bEnable;
            }

            if (bEnable == true)
            {
                colliderRight.GetComponent<GUIWidgetInput>().onPress += OnColliderPress;
            }
            else
            {
                colliderRight.GetComponent<GUIWidgetInput>().onPress -= OnColliderPress;
            }
        }

        if (colliderTop != null)
        {
            if (colliderTop.GetComponent<BoxCollider2D>() != null)
            {
                colliderTop.GetComponent<BoxCollider2D>().enabled = bEnable;
            }

            if (bEnable == true)
            {
                colliderTop.GetComponent<GUIWidgetInput>().onPress += OnColliderPress;
            }
            else
            {
                colliderTop.GetComponent<GUIWidgetInput>().onPress -= OnColliderPress;
            }
        }

        if (colliderBottom != null)
        {
            if (colliderBottom.GetComponent<BoxCollider2D>() != null)
            {
                colliderBottom.GetComponent<BoxCollider2D>().enabled = bEnable;
            }

            if (bEnable == true)
            {
                colliderBottom.GetComponent<GUIWidgetInput>().onPress += OnColliderPress;
            }
            else
            {
                colliderBottom.GetComponent<GUIWidgetInput>().onPress -= OnColliderPress;
            }
        }

        _bCollidersEnable = bEnable;
    }
    #endregion

    #region =========================== CHANGE BACKGROUND SIZE ==========================

    /// <summary>
    /// Stores the size in windowSize and the sprite, then lays the frame out again.
    /// </summary>
    public void SetBackgroundSize(Vector2 v2Dimensions)
    {
        // With no background only the re-layout runs, and it then sizes the popup's collider to
        // the scene.
        if (popupBackground != null)
        {
            popupBackground.GetComponent<tk2dSlicedSprite>().dimensions = v2Dimensions;
            windowSize = v2Dimensions;
        }

        InitWindowBaseControls();
    }

    public void SetBackgroundWidth(float fWidth)
    {
        if (popupBackground != null)
        {
            // Keeps the current height, replaces only the width, then lays out the whole frame
            // again through SetBackgroundSize.
            Vector2 v2Dimensions = popupBackground.GetComponent<tk2dSlicedSprite>().dimensions;
            v2Dimensions.x = fWidth;

            SetBackgroundSize(v2Dimensions);
        }
    }

    public void SetBackgroundHeight(float fHeight)
    {
        if (popupBackground != null)
        {
            // Keeps the current width and replaces only the height, then lays out again.
            Vector2 v2Dimensions = popupBackground.GetComponent<tk2dSlicedSprite>().dimensions;
            v2Dimensions.y = fHeight;

            SetBackgroundSize(v2Dimensions);
        }
    }

    #endregion

    #region =========================== TOP WINDOW BANNER ==========================    

    public void SetTopWindowGradientColor(int iRed256, int iGreen256, int iBlue256)
    {
        if (topWindowBanner == null)
        {
            return;
        }

        BaseGraphicControl topGradient = topWindowBanner.GetComponent<BaseControlContainer>().GetChildByName("topWindowGradient").GetComponent<BaseGraphicControl>();

        // This colour holds until the next InitWindowBaseControls call, which applies
        // TopWindowBannerColor again.
        topGradient.SetColor256(iRed256, iGreen256, iBlue256);
    }

    #endregion
}

#endregion
