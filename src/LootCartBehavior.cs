/*
 * Moves a loot cart between an off-screen point and a parked spot beside the player's castle, and
 * lets the player collect gold and mana that build up per defeated castle. Start restores the
 * parked state from the profile and listens for scene loading. When loading ends, the castle edge
 * and parallax corrections are fixed and _bInited is set. Only after that does Update run the
 * four-state movement machine and accept parallax input. While parked, a notification button is
 * shown and kept over an anchor each LateUpdate. CollectResourcesFromLootCart credits what storage
 * can hold, stores remainders and timestamps, and sends the cart away only when everything fit.
 */
using UnityEngine;

public class LootCartBehavior : MonoBehaviour
{
    /// <summary>
    /// Gap left of the castle's left edge. A castle centred at x = 50 with width 20 parks the cart
    /// at 50 − 10 − 3 = 37.
    /// </summary>
    private const int           EDGE_MARGIN = 3; 

    /// <summary>
    /// Its x is replaced each frame by the castle perimeter. Only y and z keep their inspector
    /// values.
    /// </summary>
    public Vector3              v3NearCastleLocalPoint;
    public Vector3              v3OutsideLocalPoint;

    /// <summary>
    /// Maps normalized trip time to the Lerp factor, so the curve shapes acceleration and braking.
    /// </summary>
    public AnimationCurve       locationLootCart;

    /// <summary>
    /// Seconds spent on the current trip. It is reset to zero when a trip ends.
    /// </summary>
    public float                fTravelTime;

    public GameObject           notificationPrefab;
    public GameObject           resources;
    public GameObject           notificationAnchor;

    private enum LootCartState
    {
        OUTSIDE,
        MOVE_TO_CASTLE,
        NEAR_CASTLE,
        MOVE_TO_OUSIDE
    }

    private LootCartState           _lootCartState;

    /// <summary>
    /// Only x accumulates, from the parallax and gyro inputs. It is added to every position the
    /// cart is given.
    /// </summary>
    private Vector3                 _parallaxOffset;

    /// <summary>
    /// Previous frame's position. The wheel speed comes from the x change against it.
    /// </summary>
    private Vector3                 _v3LastPosition;

    private GameObject              _notificationButton;

    private RotateBehaviour[]       _wheels;

    /// <summary>
    /// Stays false until the scene finishes loading. Until then Update does nothing and parallax
    /// input is ignored.
    /// </summary>
    private bool                    _bInited = false;

    /// <summary>
    /// Parked x derived from the castle's left edge in OnSceneLoad.
    /// </summary>
    private float                   _fCastlePerimeter;

    /// <summary>
    /// This is only a default. Start overwrites it from balance data, and the OUTSIDE state
    /// compares it with the seconds since the cart was last seen.
    /// </summary>
    private float                   _fSecondsToShowLootCart = 30.0f;

    /// <summary>
    /// Duration in seconds of each trip.
    /// </summary>
    public float                    fTravelTimeMax = 10.0f;

    /// <summary>
    /// Scales the per-frame x distance into a wheel rotation speed.
    /// </summary>
    public float                    fWheelSpeed = 100.0f;


    /// <summary>
    /// If the profile says the cart is already showing, it starts parked instead of waiting
    /// outside.
    /// </summary>
    private void Start()
    {
        _lootCartState = LootCartState.OUTSIDE;

        _wheels = GetComponentsInChildren<RotateBehaviour>();

        _fSecondsToShowLootCart = Singleton.DataManager.BalconomyManager.Viewer.GetTimeToShowLootCart();

        if (Singleton.DataManager.ProfileManager.Viewer.IsLootCartShowed())
        {
            _lootCartState = LootCartState.NEAR_CASTLE;
            SetLootCartPosition(v3NearCastleLocalPoint);
        }

        // The handler unsubscribes itself at the END phase, so it runs for one load only.
        Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
    }

    private void Update()
    {
        if (_bInited == true)
        {
            // Each frame the parked target is rebuilt from the fixed perimeter. SetLootCartPosition
            // adds the current parallax offset.
            v3NearCastleLocalPoint.x = _fCastlePerimeter;

            switch (_lootCartState)
            {
                case LootCartState.MOVE_TO_CASTLE:
                    {
                        // Example: after 5 s of a 10 s trip the curve is sampled at 0.5.
                        fTravelTime = fTravelTime + Time.deltaTime;

                        var interpolation = locationLootCart.Evaluate(fTravelTime / fTravelTimeMax);
                        var currentPos = Vector3.Lerp(v3OutsideLocalPoint, v3NearCastleLocalPoint, interpolation);

                        // Moving toward +x gives a negative value. Last x 10 and current x 10.2
                        // make the wheels spin at −0.2 × 100 = −20.
                        var distance = _v3LastPosition.x - currentPos.x;

                        foreach(var wheel in _wheels)
                        {
                            wheel.EnableRotate(true);
                            wheel.rotateSpeed = distance * fWheelSpeed;
                        }

                        _v3LastPosition = currentPos;

                        SetLootCartPosition(currentPos);

                        // The trip ends on the first frame past the maximum. That last frame
                        // samples the curve beyond 1, and Vector3.Lerp clamps the factor to 1.
                        if (fTravelTime > fTravelTimeMax)
                        {
                            fTravelTime = 0.0f;

                            _lootCartState = LootCartState.NEAR_CASTLE;
                        }
                    }
                    break;
                case LootCartState.MOVE_TO_OUSIDE:
                    {
                        fTravelTime = fTravelTime + Time.deltaTime;

                        var interpolation = locationLootCart.Evaluate(fTravelTime / fTravelTimeMax);
                        var currentPos = Vector3.Lerp(v3NearCastleLocalPoint, v3OutsideLocalPoint, interpolation);

                        var distance = _v3LastPosition.x - currentPos.x;

                        foreach (var wheel in _wheels)
                        {
                            wheel.EnableRotate(true);
                            wheel.rotateSpeed = distance * fWheelSpeed;
                        }

                        _v3LastPosition = currentPos;

                        SetLootCartPosition(currentPos);

                        if (fTravelTime > fTravelTimeMax)
                        {
                            fTravelTime = 0.0f;

                            _lootCartState = LootCartState.OUTSIDE;
                        }
                    }
                    break;
                // Re-applied every frame so the parked cart follows parallax changes. The
                // notification is also re-shown if it was hidden.
                case LootCartState.NEAR_CASTLE:
                    {
                        SetLootCartPosition(v3NearCastleLocalPoint);

                        ShowResourceNotification();

                        foreach(var wheel in _wheels)
                        {
                            wheel.EnableRotate(false);
                        }
                    }
                    break;
                case LootCartState.OUTSIDE:

                    SetLootCartPosition(v3OutsideLocalPoint);

                    foreach (var wheel in _wheels)
                    {
                        wheel.EnableRotate(false);
                    }

                    // The cart only sets out once the time since it was last seen exceeds the
                    // balance threshold and at least one enemy castle has been defeated. The
                    // profile is then marked as showing, and the server is told.
                    if (Singleton.DataManager.ProfileManager.Viewer.TimeBetweenNowAndLastLootCartSeen().TotalSeconds > _fSecondsToShowLootCart &&
                        Singleton.DataManager.ProfileManager.Viewer.IsAnyEnemyCastleDefeated() == true)
                    {
                        _lootCartState = LootCartState.MOVE_TO_CASTLE;

                        resources.GetComponent<BaseGraphicControl>().Show(0.2f);

                        Singleton.DataManager.ProfileManager.Writer.SetLootCartShowed(true);

                        Usefull.Request.PostShowLootCart(true, Singleton.DataManager.ProfileManager.Viewer.GetLastLootCartSeenNixTimestamp());
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Runs after movement so the screen-space button tracks the anchor's final position for the
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        if (_notificationButton != null)
        {
            _notificationButton.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(notificationAnchor.transform.position);
        }
    }

    /// <summary>
    /// The button is created on the first parked frame and parented under the main scene layout.
    /// Later calls only re-show it if it is neither shown nor showing.
    /// </summary>
    private void ShowResourceNotification()
    {
        if (_notificationButton == null)
        {
            _notificationButton = Instantiate(notificationPrefab) as GameObject;

            MainSceneLayout mainSceneLayoutRef = FindObjectOfType<MainSceneLayout>();

            _notificationButton.transform.parent = mainSceneLayoutRef.transform;
            _notificationButton.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(notificationAnchor.transform.position);

            _notificationButton.GetComponent<BaseControl>().InitControl(true);
            _notificationButton.GetComponent<BaseControl>().Activate(false);
            _notificationButton.GetComponent<BaseControl>().Show(0.2f);

            _notificationButton.GetComponent<LootCartNotificationControl>().mainSceneLayoutRef = mainSceneLayoutRef;
        }
        else
        {
            if (_notificationButton.GetComponent<BaseControl>().IsShowOrShowInProgress() == false)
            {
                _notificationButton.GetComponent<BaseControl>().Show(0.2f);
            }
        }
    }

    /// <summary>
    /// The stored leftover plus production since the last collect is capped at a full cart. Each
    /// resource is credited up to free storage, and any excess stays as leftover. Returns early,
    /// changing nothing, when both storages are full.
    /// </summary>
    public void CollectResourcesFromLootCart()
    {
        LootCartData lootCartData = new LootCartData();

        int goldFromLootCart = Singleton.DataManager.ProfileManager.Viewer.GetQuantityOfResourcesInLootCart(ResourceManager.ResourceType.GOLD);
        int manaFromLootCart = Singleton.DataManager.ProfileManager.Viewer.GetQuantityOfResourcesInLootCart(ResourceManager.ResourceType.MANA);

        lootCartData.defeatedCastles = Singleton.DataManager.ProfileManager.Viewer.GetNumberOfDefeatedCastles();

        // Full-cart cap: 0.5 gold/s × 2 castles × 3600 s fill time allows at most 3600 gold.
        int goldInLootCartAtFillTime = (int)(Singleton.DataManager.BalconomyManager.Viewer.GetLootCartGoldProductionRate() * lootCartData.defeatedCastles * Singleton.DataManager.BalconomyManager.Viewer.GetLootCartTimeToFill());
        int manaInLootCartAtFillTime = (int)(Singleton.DataManager.BalconomyManager.Viewer.GetLootCartManaProductionRate() * lootCartData.defeatedCastles * Singleton.DataManager.BalconomyManager.Viewer.GetLootCartTimeToFill());

        System.DateTime now = Singleton.TimeMachine.GetRealUtcTime();

        // Production time runs from the last collect, which is reset at the end of every collect
        // that does not return early.
        System.TimeSpan diff = now.Subtract(Singleton.DataManager.ProfileManager.Viewer.GetLastLootCartCollectedTimestamp());

        double secondsFromLastCollect = diff.TotalSeconds;

        // Example: 100 left over plus 0.5 × 2 × 600 s gives 700. The int cast truncates fractions.
        int goldInLootCart = (int)(goldFromLootCart + Singleton.DataManager.BalconomyManager.Viewer.GetLootCartGoldProductionRate() * lootCartData.defeatedCastles * secondsFromLastCollect);
        int manaInLootCart = (int)(manaFromLootCart + Singleton.DataManager.BalconomyManager.Viewer.GetLootCartManaProductionRate() * lootCartData.defeatedCastles * secondsFromLastCollect);

        // Limits the result to the range from 0 to the full-cart cap.
        goldInLootCart = Mathf.Clamp(goldInLootCart, 0, goldInLootCartAtFillTime);
        manaInLootCart = Mathf.Clamp(manaInLootCart, 0, manaInLootCartAtFillTime);

        int amountOfGoldAbleToCollect = Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.GOLD);
        int amountOfManaAbleToCollect = Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.MANA);

        // Both storages full: only a message and an error sound. Timestamps are not touched, so
        // production keeps accumulating.
        if (amountOfGoldAbleToCollect == 0 &&
            amountOfManaAbleToCollect == 0)
        {
            Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_13"), Color.red);

            SoundManager.PlaySFX("ui_error");
            return;
        }
        else
        {
            // No gold room: all computed gold is saved as leftover and credited at a later
            // collect.
            if (amountOfGoldAbleToCollect == 0)
            {
                Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_13"), Color.red);

                Singleton.DataManager.ProfileManager.Writer.SetResourcesLeftInLootCart(ResourceManager.ResourceType.GOLD, goldInLootCart);
            }
            else
            {
                // Everything fits, so the gold leftover is zeroed. No fly text is shown for zero
                // gold.
                if (goldInLootCart <= amountOfGoldAbleToCollect)
                {
                    lootCartData.goldCollected                      = goldInLootCart;

                    Singleton.DataManager.ProfileManager.Writer.SetResourcesLeftInLootCart(ResourceManager.ResourceType.GOLD, 0);

                    if (goldInLootCart != 0)
                    {
                        SpawnFlyParticleText(goldInLootCart.ToString(), ResourceManager.ResourceType.GOLD);
                    }
                }
                else
                {
                    // Partial take: with 700 gold and 250 free, 250 is collected and 450 stays in
                    // the cart.
                    lootCartData.goldCollected                      = amountOfGoldAbleToCollect;

                    Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_13"), Color.red);

                    Singleton.DataManager.ProfileManager.Writer.SetResourcesLeftInLootCart(ResourceManager.ResourceType.GOLD, goldInLootCart - amountOfGoldAbleToCollect);

                    SpawnFlyParticleText(amountOfGoldAbleToCollect.ToString(), ResourceManager.ResourceType.GOLD);
                }
            }

            if (amountOfManaAbleToCollect == 0)
            {
                Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_13"), Color.red);

                Singleton.DataManager.ProfileManager.Writer.SetResourcesLeftInLootCart(ResourceManager.ResourceType.MANA, manaInLootCart);
            }
            else
            {
                if (manaInLootCart <= amountOfManaAbleToCollect)
                {
                    lootCartData.manaCollected                      = manaInLootCart;

                    Singleton.DataManager.ProfileManager.Writer.SetResourcesLeftInLootCart(ResourceManager.ResourceType.MANA, 0);

                    if (manaInLootCart != 0)
                    {
                        SpawnFlyParticleText(manaInLootCart.ToString(), ResourceManager.ResourceType.MANA);
                    }
                }
                else
                {
                    lootCartData.manaCollected                      = amountOfManaAbleToCollect;

                    Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_13"), Color.red);

                    Singleton.DataManager.ProfileManager.Writer.SetResourcesLeftInLootCart(ResourceManager.ResourceType.MANA, manaInLootCart - amountOfManaAbleToCollect);

                    SpawnFlyParticleText(amountOfManaAbleToCollect.ToString(), ResourceManager.ResourceType.MANA);
                }
            }
        }

        // The server is notified before storage is credited. Both use the same collected amounts.
        Usefull.Request.PostLootCartCollect(JsonUtility.ToJson(lootCartData));

        Singleton.ResourceManager.AddResourceToStorage(ResourceManager.ResourceType.GOLD, lootCartData.goldCollected);
        Singleton.ResourceManager.AddResourceToStorage(ResourceManager.ResourceType.MANA, lootCartData.manaCollected);

        Singleton.BIManager.LogEvent(BIManager.RESOURCE_COLLECT_BAEVENT.LOOT_CART, "GOLD_AMOUNT", lootCartData.goldCollected.ToString(), "MANA_AMOUNT", lootCartData.manaCollected.ToString());

        // The cart leaves only when neither resource left a remainder. A type with no room counts
        // as fitting only if its amount is zero.
        if (goldInLootCart <= amountOfGoldAbleToCollect &&
            manaInLootCart <= amountOfManaAbleToCollect)
        {
            _notificationButton.GetComponent<LootCartNotificationControl>().OnSelected(false);

            _notificationButton.GetComponent<LootCartNotificationControl>().Hide(0.2f);

            Singleton.DataManager.ProfileManager.Writer.SetLastLootCartSeenTimestamp(Singleton.TimeMachine.GetRealUtcTime());
            Singleton.DataManager.ProfileManager.Writer.SetLootCartShowed(false);

            Usefull.Request.PostShowLootCart(false, Singleton.DataManager.ProfileManager.Viewer.GetLastLootCartSeenNixTimestamp());

            _lootCartState = LootCartState.MOVE_TO_OUSIDE;

            resources.GetComponent<BaseGraphicControl>().Hide(0.2f);
        }
        else
        {
            // Some resource remains, so the cart stays parked and the button is just deselected.
            _notificationButton.GetComponent<LootCartNotificationControl>().OnSelected(false);
        }

        // Restarts production from now. Carried-over amounts live in the leftover values written
        // above.
        Singleton.DataManager.ProfileManager.Writer.SetLastLootCartCollectedTimestamp(Singleton.TimeMachine.GetRealUtcTime());

        // Saves the profile now rather than waiting.
        Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
    }

    /// <summary>
    /// Spawns a flying amount label at the cart's screen position, under the main scene layout.
    /// </summary>
    private void SpawnFlyParticleText(string textToShow, ResourceManager.ResourceType resType)
    {
        GameObject flyParticleText = Instantiate (Resources.Load ("Prefabs/GUI/Controls/TextParticle")) as GameObject;

        MainSceneLayout mainSceneLayoutRef = FindObjectOfType<MainSceneLayout>();
        flyParticleText.transform.parent = mainSceneLayoutRef.transform;

        flyParticleText.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(gameObject.transform.position);

        flyParticleText.GetComponent<TextParticle>().StartFlyEffect(textToShow, resType, gameObject, 5f, -1f);
    }

    /// <summary>
    /// Ignored before initialisation. Only the x component is used.
    /// </summary>
    public void SetParallaxInfluence(Vector3 Parallax)
    {
        if (_bInited == true)
        {
            _parallaxOffset += new Vector3(Parallax.x, 0, 0);
        }
    }

    public void SetParallaxGyro(float parallaxGyroDelta)
    {
        if (_bInited == true)
        {
            _parallaxOffset += new Vector3(parallaxGyroDelta, 0, 0);
        }
    }

    /// <summary>
    /// Every placement goes through here, so the parallax offset is applied in one place.
    /// </summary>
    private void SetLootCartPosition(Vector3 position)
    {
        Usefull.SetLocalPosition(gameObject, position + _parallaxOffset);
    }

    private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        if (phase == ScenesManager.LevelStatePhase.PROGRESS)
        {
            if (Singleton.CastleManager.myCastle != null)
            {
                // Measured during loading, once the player's castle exists.
                _fCastlePerimeter = Singleton.CastleManager.myCastle.GetCenterOfCastle().x - Singleton.CastleManager.myCastle.GetCastleSize().x / 2.0f - EDGE_MARGIN;
            }
        }

        if (phase == ScenesManager.LevelStatePhase.END)
        {
            // Removes the current parallax offset, so adding it back in SetLootCartPosition lands
            // on the intended points.
            _fCastlePerimeter -= _parallaxOffset.x;
            v3OutsideLocalPoint.x -= _parallaxOffset.x;

            // From here on Update runs and parallax input accumulates.
            _bInited = true;

            Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
        }
    }
}
