/*
 * Collects static helpers that game code calls instead of working with engine, GUI, server and
 * file APIs directly. The position extensions write straight to a Transform, and the Vector2
 * overloads route into one Transform method so each object's own z survives. Sprite sizing reads
 * the visible scene size from a camera and turns it into tk2d scale factors or pixel dimensions.
 * Request builds JSON bodies and hands them to ServerApi; its only shared state is the list of
 * shots still waiting to be sent. File reading hands encrypted text to Crypto, and text only
 * round-trips when encryption and decryption use the same ECryptoKey.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's utility library: short calls into the GUI, sprite sizing over tk2d, typed server
/// requests, time formatting, save-file encryption, native Android calls, file helpers, colour
/// helpers, layer helpers and position setters for GameObjects and Transforms.
/// </summary>
public static partial class Usefull
{
    #region Positions
    public static void SetLocalPosition(this GameObject go, Vector3 position)
    {
        // Writes all three components, so this overload can change draw depth, unlike the Vector2
        // overloads below.
        go.transform.localPosition = position;
    }

    public static void SetLocalPosition(this Transform transform, Vector3 position)
    {
        transform.localPosition = position;
    }

    /// <summary>
    /// A 2D position keeps the object's own z, so its depth order stays as it was.
    /// </summary>
    public static void SetLocalPosition(this GameObject go, Vector2 position)
    {
        // The argument is still a Vector2, so overload resolution picks the Transform and Vector2
        // version; the z-keeping path is taken instead of an implicit conversion to Vector3 with z
        // 0.
        SetLocalPosition(go.transform, position);
    }

    public static void SetLocalPosition(this Transform transform, Vector2 position)
    {
        // Reads the current local z before writing, e.g. an object at (1, 2, -5) given (3, 4) ends
        // at (3, 4, -5).
        transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
    }

    public static void SetLocalPosition(this GameObject go, float x, float y)
    {
        // Wraps the two floats in a Vector2 so the call goes through the z-keeping overload.
        SetLocalPosition(go.transform, new Vector2(x, y));
    }

    public static void MoveLocalPosition(this GameObject go, Vector3 offset)
    {
        // The whole offset is added, so z moves too whenever offset.z is not zero.
        go.transform.localPosition += offset;
    }

    public static void MoveLocalPosition(this GameObject go, float x, float y = 0.0f)
    {
        // The z offset is fixed at 0, so depth stays put; y defaults to 0, e.g.
        // MoveLocalPosition(go, 2) shifts by (2, 0, 0).
        go.transform.localPosition += new Vector3(x, y, 0.0f);
    }

    public static void SetWorldPosition(this GameObject go, Vector3 position)
    {
        // Sets the world position; the engine works out the matching local position from the
        // parent chain.
        go.transform.position = position;
    }

    public static void SetWorldPosition(this Transform transform, Vector3 position)
    {
        transform.position = position;
    }
    #endregion

    /// <summary>
    /// One-line calls into the popup and message managers of the GUI.
    /// </summary>
    public static class ShortCalls
    {
        public static void ShowPopup(PopupManager.EPopupType popupType, BasePopup.PopupParams popupParams = null, bool bForce = false)
        {
            // A thin pass-through: null params and bForce go to the popup manager as given.
            Singleton.GuiManager.Popups.ShowPopup(popupType, popupParams, bForce);
        }

        /// <summary>
        /// The callback runs once the popup's window is loaded (at once when it already is).
        /// </summary>
        public static void ShowPopupWithCallback(PopupManager.EPopupType popupType, BasePopup.PopupParams popupParams, PopupLoaded onPopupLoaded, bool bForce = false)
        {
            // Showing is requested first and the callback is registered second; both are keyed by
            // the same popupType.
            Singleton.GuiManager.Popups.ShowPopup(popupType, popupParams, bForce);
            Singleton.GuiManager.Popups.RegisterLoadedCallback(popupType, onPopupLoaded);
        }

        public static void HidePopup(PopupManager.EPopupType popupType, float fFadeTime = 0.2f)
        {
            // Hides through HidePopupIfExists with the given fade time, 0.2 seconds unless the
            // caller passes another.
            Singleton.GuiManager.Popups.HidePopupIfExists(popupType, fFadeTime);
        }

        public static void ShowCurtain(BlockCurtain.ECurtainType eCurtainType)
        {
            // A curtain is shown as an ordinary BLOCK_CURTAIN popup with its kind carried in the
            // params, but it is hidden through a separate manager call keyed by that same curtain
            // kind.
            ShowPopup(PopupManager.EPopupType.BLOCK_CURTAIN, new BlockCurtain.BlockCurtainParams(eCurtainType));
        }

        public static void HideCurtain(BlockCurtain.ECurtainType eCurtainType)
        {
            Singleton.GuiManager.Popups.HideCurtain(eCurtainType);
        }

        public static void ShowCustomMessage(string sTitle, string sMessage)
        {
            // Wraps the two strings in MessageParams with the custom message kind and the info
            // type, so callers supply only title and text.
            ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
                new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_CUSTOM, MessagePopup.EMessegeType.MESSAGE_INFO, sTitle, sMessage));
        }

        public static MessageTextControl ShowSimpleMessageText(string sText, UnityEngine.Color color, bool bTimerHiding = true)
        {
            // Hands the caller the control the message manager creates; with bTimerHiding left at
            // true the message is passed on as timer-hidden.
            return Singleton.GuiManager.Messages.AddMessage(sText, color, bTimerHiding);
        }
    }

    /// <summary>
    /// Sprite changes and sizing over tk2d; sizes are in scene units of the GUI camera.
    /// </summary>
    public static class Sprite
    {
        /// <summary>
        /// Falls back to the second name when the collection has no sprite of the first; with
        /// neither present the sprite stays as it is.
        /// </summary>
        public static void ChangeSprite(GameObject go, string sSpriteName, string sFallbackSpriteName = "")
        {
            // Requires a tk2dBaseSprite on go; without one the call logs a warning and changes
            // nothing.
            tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
            if (sprite == null)
            {
                Debug.LogWarning("ChangeSprite: no tk2d sprite on " + go.name);
                return;
            }
            ChangeSprite(sprite, sSpriteName, sFallbackSpriteName);
        }

        public static void ChangeSprite(tk2dBaseSprite sprite, string sSpriteName, string sFallbackSpriteName = "")
        {
            // Without a collection there is nothing to look names up in, so the sprite is left as
            // it is.
            if (sprite.Collection == null)
            {
                Debug.LogWarning("ChangeSprite: no sprite collection on " + sprite.name);
                return;
            }

            // The -1 is the value tk2d returns for an unknown name, and the negative id means not
            // found in the checks below. The fallback is looked up only when it is non-empty, so
            // the default "" skips the second lookup. Example: primary missing and fallback
            // present gives the fallback's id; both missing leaves -1 and an unchanged sprite.
            int spriteId = sprite.Collection.GetSpriteIdByName(sSpriteName, -1);
            if (spriteId < 0 && !string.IsNullOrEmpty(sFallbackSpriteName))
            {
                spriteId = sprite.Collection.GetSpriteIdByName(sFallbackSpriteName, -1);
            }

            if (spriteId < 0)
            {
                // The warning names only the primary sprite, even when a fallback was tried as
                // well.
                Debug.LogWarning("ChangeSprite: no sprite named " + sSpriteName);
                return;
            }
            sprite.SetSprite(spriteId);
        }

        public static void SetSprite(tk2dSpriteCollectionData collection, GameObject go, string sSpriteName)
        {
            // Has none of ChangeSprite's checks: go must carry a tk2dBaseSprite, and tk2d resolves
            // the name in the given collection, which the sprite then uses.
            go.GetComponent<tk2dBaseSprite>().SetSprite(collection, sSpriteName);
        }

        /// <summary>
        /// Width and height of what the GUI camera shows (the main camera when there is no GUI
        /// camera, the screen in pixels when there is no camera at all).
        /// </summary>
        public static Vector2 GetSceneSize()
        {
            Camera camera = null;
            if (Singleton.CameraManager != null && Singleton.CameraManager.GUICamera != null)
            {
                // The GUI camera is reached through CameraManager's GUICamera object and its
                // Camera component; a missing manager, object or component moves on to
                // Camera.main.
                camera = Singleton.CameraManager.GUICamera.GetComponent<Camera>();
            }
            if (camera == null)
            {
                camera = Camera.main;
            }
            if (camera == null)
            {
                // This last fallback is in pixels, not scene units, so sizes computed from it are
                // on a different scale from the camera cases.
                return new Vector2(Screen.width, Screen.height);
            }

            // For an orthographic camera orthographicSize is half the view height, and width
            // follows from the aspect. Example: size 3.2 and aspect 1.5 give 6.4 high by 9.6 wide.
            float height = 2.0f * camera.orthographicSize;
            return new Vector2(height * camera.aspect, height);
        }

        /// <summary>
        /// Scales the sprite so its full (untrimmed) frame covers the scene times fScale; with
        /// bKeepAspect the larger of the two axis factors is used for both. A sprite that shows
        /// nothing keeps its scale.
        /// </summary>
        public static void SetSpriteToFullscreen(tk2dSprite sprite, float fScale, bool bKeepAspect)
        {
            if (sprite.CurrentSprite == null)
            {
                return;
            }
            // The untrimmed bounds include the frame's transparent border, so the whole frame,
            // padding included, is fitted to the scene.
            ScaleSpriteToScene(sprite, sprite.CurrentSprite.GetUntrimmedBounds().size, fScale, bKeepAspect);
        }

        /// <summary>
        /// As SetSpriteToFullscreen, measured on the trimmed frame (the drawn pixels only).
        /// </summary>
        public static void SetSpriteToFullscreenWithTrimming(tk2dSprite sprite, float fScale, bool bKeepAspect)
        {
            if (sprite.CurrentSprite == null)
            {
                return;
            }
            // Trimmed bounds leave out the transparent border, so the visible pixels fill the
            // scene and any padding extends past its edges.
            ScaleSpriteToScene(sprite, sprite.CurrentSprite.GetBounds().size, fScale, bKeepAspect);
        }

        /// <summary>
        /// Gives a sliced sprite the scene's size times fSizeMultiplier, drawn at fSpriteScale (a
        /// smaller scale means a coarser, cheaper mesh of the same size on screen).
        /// </summary>
        public static void SetSpriteToFullscreen(tk2dSlicedSprite sprite, float fSizeMultiplier, float fSpriteScale = 1.0f)
        {
            // Scale is set before the pixel conversion because ToSpritePixelsX and ToSpritePixelsY
            // divide by the sprite's current scale; in the other order the size would be worked
            // out for the old scale. Example: a scene 10 units wide, texel 0.01 and fSpriteScale
            // 0.5 give 2000 pixels, which at scale 0.5 still spans 10 units.
            sprite.scale = new Vector3(fSpriteScale, fSpriteScale, 1.0f);
            // Both axes are multiplied by the same factor; values above 1 make the sprite larger
            // than the view.
            Vector2 sceneSize = GetSceneSize() * fSizeMultiplier;
            sprite.dimensions = new Vector2(ToSpritePixelsX(sprite, sceneSize.x), ToSpritePixelsY(sprite, sceneSize.y));
        }

        public static void ChangeSlicedSpriteWidth(GameObject go, float fWidth)
        {
            tk2dSlicedSprite sprite = go.GetComponent<tk2dSlicedSprite>();
            // The width is given in scene units and converted at the sprite's current scale, while
            // the height keeps its pixel value; go must carry a tk2dSlicedSprite.
            sprite.dimensions = new Vector2(ToSpritePixelsX(sprite, fWidth), sprite.dimensions.y);
        }

        public static void ChangeSlicedSpriteHeight(GameObject go, float fHeight)
        {
            tk2dSlicedSprite sprite = go.GetComponent<tk2dSlicedSprite>();
            // Same conversion for the height; the width keeps its pixel value.
            sprite.dimensions = new Vector2(sprite.dimensions.x, ToSpritePixelsY(sprite, fHeight));
        }

        public static void ChangeTiledSpriteWidth(GameObject go, float fWidth)
        {
            tk2dTiledSprite sprite = go.GetComponent<tk2dTiledSprite>();
            // Tiled sprites size through dimensions the same way as sliced ones, so the same
            // conversion applies.
            sprite.dimensions = new Vector2(ToSpritePixelsX(sprite, fWidth), sprite.dimensions.y);
        }

        public static void ChangeTiledSpriteHeight(GameObject go, float fHeight)
        {
            tk2dTiledSprite sprite = go.GetComponent<tk2dTiledSprite>();
            sprite.dimensions = new Vector2(sprite.dimensions.x, ToSpritePixelsY(sprite, fHeight));
        }

        private static void ScaleSpriteToScene(tk2dBaseSprite sprite, Vector3 spriteSize, float fScale, bool bKeepAspect)
        {
            Vector2 sceneSize = GetSceneSize();
            // A zero-size axis cannot be divided by, so that axis takes fScale alone. Example:
            // scene 9.6 by 6.4, sprite 4 by 4, fScale 1 give scaleX 2.4 and scaleY 1.6.
            float scaleX = spriteSize.x > 0.0f ? sceneSize.x / spriteSize.x * fScale : fScale;
            float scaleY = spriteSize.y > 0.0f ? sceneSize.y / spriteSize.y * fScale : fScale;
            if (bKeepAspect)
            {
                // Taking the larger factor makes the sprite cover the scene and overflow along the
                // other axis instead of leaving bars; in the example above both axes become 2.4.
                scaleX = scaleY = Mathf.Max(scaleX, scaleY);
            }
            // Only x and y are fitted; the sprite's z scale stays as it was.
            sprite.scale = new Vector3(scaleX, scaleY, sprite.scale.z);
        }

        // Sliced and tiled dimensions are in the collection's pixels: one pixel is texelSize
        // scene units at scale 1 (taken as 1 for a sprite that shows nothing yet).
        private static float ToSpritePixelsX(tk2dBaseSprite sprite, float fSceneUnits)
        {
            // texel is scene units per collection pixel at the current scale; Abs keeps a mirrored
            // sprite with negative scale from getting negative dimensions. Example: texel 0.01 at
            // scale 2 makes 3 scene units into 150 pixels.
            float texel = (sprite.CurrentSprite == null ? 1.0f : sprite.CurrentSprite.texelSize.x) * Mathf.Abs(sprite.scale.x);
            // A zero texel, as with a zero scale, returns the scene units unconverted rather than
            // dividing by zero.
            return texel > 0.0f ? fSceneUnits / texel : fSceneUnits;
        }

        private static float ToSpritePixelsY(tk2dBaseSprite sprite, float fSceneUnits)
        {
            float texel = (sprite.CurrentSprite == null ? 1.0f : sprite.CurrentSprite.texelSize.y) * Mathf.Abs(sprite.scale.y);
            return texel > 0.0f ? fSceneUnits / texel : fSceneUnits;
        }
    }

    /// <summary>
    /// Typed server calls: each builds its JSON body with the request-data classes of
    /// ServerManager and FightModel and hands on to ServerApi, which sends it.
    /// </summary>
    public static class Request
    {
        /// <summary>
        /// Shots not yet sent in a shoot request that went through; a failed request puts its
        /// shots back so they go out with the next one.
        /// </summary>
        private static List<ShootedProjectileData.ProjectileInfo> _stackedShots = new List<ShootedProjectileData.ProjectileInfo>();

        public static void ClearStackedRequest()
        {
            // Drops every pending shot, so shots left over from a failed request no longer go out
            // with the next one.
            _stackedShots.Clear();
        }

        #region GET
        public static void GetServerHealthCheck(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            // The GET wrappers below only forward their arguments to the ServerApi call of the
            // same name; none of them builds a body.
            ServerApi.GetServerHealthCheck(onComplete, onError);
        }

        public static void GetServerTime(ServerRequestComplete onComplete = null)
        {
            ServerApi.GetServerTime(onComplete);
        }

        /// <summary>
        /// Asks for the whole history (from timestamp 0); the handler replaces its list with it.
        /// </summary>
        public static void GetFightHistory(ServerRequestComplete onComplete = null)
        {
            ServerApi.GetFightHistory(0, onComplete);
        }

        public static void GetPrepareFightHistory(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetPrepareFightHistory(onComplete, onError);
        }

        public static void GetUserData(string userId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetUserData(userId, onComplete, onError);
        }

        public static void GetRefreshMap(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetRefreshMap(onComplete, onError);
        }

        public static void GetReplay(string replayId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetReplay(replayId, onComplete, onError);
        }

        public static void GetTopGlobalPlayers(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetTopGlobalPlayers(onComplete, onError);
        }

        public static void GetLeagueList(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetLeagueList(onComplete, onError);
        }

        public static void GetTutorialCheck(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetTutorialCheck(onComplete, onError);
        }

        public static void GetDebugRemoveProjectiles(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetDebugRemoveProjectiles(onComplete, onError);
        }

        public static void GetDebugAddProjectiles(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetDebugAddProjectiles(onComplete, onError);
        }

        public static void GetDebugUpgradeProjectiles(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetDebugUpgradeProjectiles(onComplete, onError);
        }

        public static void GetDebugDowngradeProjectiles(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.GetDebugDowngradeProjectiles(onComplete, onError);
        }
        #endregion

        #region Login and user
        public static void PostInit(string loginPasswordJSON, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostInit(loginPasswordJSON, onComplete, onError);
        }

        public static void PostDisplayName(string displayName, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostDisplayName(displayName, onComplete, onError);
        }

        public static void PutUserUpdate(string profileJSON, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PutUserUpdate(profileJSON, onComplete, onError);
        }

        public static void PostUserActivity(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            // The call carries no data of its own, so the body is an empty JSON object;
            // PostRefillResources and PostFreeGemsCommercial do the same.
            ServerApi.PostUserActivity("{}", onComplete, onError);
        }

        public static void PostUserRateApp(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostUserRateApp(onComplete, onError);
        }

        public static void PostClanEmail(string email, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostClanEmail(email, onComplete, onError);
        }

        public static void PostTutorialProgress(int tutorialState, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            // The tutorial state number is put into a JSON body by TutorialProgressRequestData
            // before sending.
            ServerApi.PostTutorialProgress(ServerManager.TutorialProgressRequestData.GetRequestBody(tutorialState), onComplete, onError);
        }

        public static void PostStoryProgress(string eventId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostStoryProgress(ServerManager.StoryProgressRequestData.GetRequestBody(eventId), onComplete, onError);
        }

        public static void PostLastNotificationVisible(long timestamp, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostLastNotificationVisible(ServerManager.LastNotificationVisibleRequestData.GetRequestBody(timestamp), onComplete, onError);
        }

        public static void PostCollectAchievement(string achievementId, int reward, int step, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostCollectAchievement(ServerManager.CollectAchievementRequestData.GetRequestBody(achievementId, reward, step), onComplete, onError);
        }

        public static void PostRefillResources(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostRefillResources("{}", onComplete, onError);
        }

        public static void PostFreeTutorialAmmo(string projectileId, int amount, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFreeTutorialAmmo(ServerManager.FreeTutorialAmmoRequest.GetRequestBody(projectileId, amount), onComplete, onError);
        }

        public static void PostFreeGemsCommercial(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFreeGemsCommercial("{}", onComplete, onError);
        }
        #endregion

        #region Castle
        public static void PostBuyRoom(string roomType, string resourceType, string clientBuildingStartTimestamp, int resourceQuantity, Vector3 position, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            // Only x and y of the position are sent; the room's z is dropped.
            ServerApi.PostBuyRoom(ServerManager.BuyRoomRequestData.GetRequestBody(roomType, resourceType, clientBuildingStartTimestamp, resourceQuantity, new Vector2(position.x, position.y)), onComplete, onError);
        }

        public static void PostSetRoomPosition(string roomId, Vector3 position, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            // As with buying, the new room position is cut to x and y.
            ServerApi.PostSetRoomPosition(ServerManager.SetRoomPositionRequestData.GetRequestBody(roomId, new Vector2(position.x, position.y)), onComplete, onError);
        }

        public static void PostUpgradeRoom(string roomId, string clientBuildingStartTimestamp, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostUpgradeRoom(ServerManager.UpgradeRoomRequestData.GetRequestBody(roomId, clientBuildingStartTimestamp), onComplete, onError);
        }

        public static void PostFinishBuilding(string roomId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFinishBuilding(ServerManager.FinishBuildingRequestData.GetRequestBody(roomId), onComplete, onError);
        }

        public static void PostFinishBuildingImmediately(string roomId, int hardSpend, double minutesToFinishConstruction, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            // This finish call takes minutes to finish, as does the research one below, while the
            // ammo finish takes seconds; the two units must not be mixed up.
            ServerApi.PostFinishBuildingImmediately(ServerManager.FinishBuildingImmediatelyRequestData.GetRequestBody(roomId, hardSpend, minutesToFinishConstruction), onComplete, onError);
        }

        public static void PostCancelBuildingRoom(string roomId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostCancelBuildingRoom(ServerManager.CancelBuildingRoomRequestData.GetRequestBody(roomId), onComplete, onError);
        }

        public static void PostBoostProduction(string roomId, int hardSpend, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostBoostProduction(ServerManager.BoostProductionRequestData.GetRequestBody(roomId, hardSpend), onComplete, onError);
        }

        public static void PostCollectResourceFromCollectors(string roomId, string resourceType, int resourceQuantity, long collectTimestamp, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostCollectResourceFromCollectors(ServerManager.CollectResourceFromCollectorsRequestData.GetRequestBody(roomId, resourceType, resourceQuantity, collectTimestamp), onComplete, onError);
        }

        public static void PostExchangeResources(int hardSpend, string resourceType, int resourceQuantity, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostExchangeResources(ServerManager.ExchangeResourcesRequestData.GetRequestBody(hardSpend, resourceType, resourceQuantity), onComplete, onError);
        }

        public static void PostDestroyFortification(string roomId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostDestroyFortification(ServerManager.DestroyFortificationRequestData.GetRequestBody(roomId), onComplete, onError);
        }

        public static void PostFlipFortification(string roomId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFlipFortification(ServerManager.FlipFortificationRequestData.GetRequestBody(roomId), onComplete, onError);
        }

        public static void PostLootCartCollect(string lootCartJSON, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostLootCartCollect(lootCartJSON, onComplete, onError);
        }

        public static void PostShowLootCart(bool showed, long seenTimestamp, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostShowLootCart(ServerManager.ShowLootCartRequestData.GetRequestBody(showed, seenTimestamp), onComplete, onError);
        }

        public static void PostCastleChange(string definitionType, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostCastleChange(definitionType, onComplete, onError);
        }
        #endregion

        #region Projectiles
        /// <summary>
        /// One unit per call; the caller sends one request per unit queued.
        /// </summary>
        public static void PostProduceAmmo(string projectileId, string productionStartTimestamp, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            // The 1 is the quantity written into the body; cancel, finish and remove below also
            // send a quantity of 1.
            ServerApi.PostProduceAmmo(ServerManager.ProduceAmmoRequestData.GetRequestBody(projectileId, productionStartTimestamp, 1), onComplete, onError);
        }

        public static void PostCancelAmmoProduction(string projectileId, int indexInProductionQueue, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostCancelAmmoProduction(ServerManager.CancelAmmoProductionRequestData.GetRequestBody(projectileId, indexInProductionQueue, 1), onComplete, onError);
        }

        public static void PostFinishProjectile(string projectileId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            // The tutorial flag is read when the call is made and sent in the body, so the same
            // call carries a different flag while the tutorial runs.
            bool isTutorialOn = Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress();
            ServerApi.PostFinishProjectile(ServerManager.FinishProjectileRequestData.GetRequestBody(projectileId, 1, isTutorialOn), onComplete, onError);
        }

        public static void PostRemoveProjectile(string projectileId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostRemoveProjectile(ServerManager.RemoveProjectileRequestData.GetRequestBody(projectileId, 1), onComplete, onError);
        }

        public static void PostFinishAmmoProduction(int hardSpend, double secondsToFinishAmmoProduction, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFinishAmmoProduction(ServerManager.FinishAmmoProductionRequestData.GetRequestBody(hardSpend, secondsToFinishAmmoProduction), onComplete, onError);
        }

        public static void PostFinishAmmoCommercial(int timeToReduceInSeconds, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFinishAmmoCommercial(ServerManager.ReduceProductionTimeRequestData.GetRequestBody(timeToReduceInSeconds), onComplete, onError);
        }

        public static void PostResearchProjectile(string projectileId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostResearchProjectile(ServerManager.ResearchProjectileRequestData.GetRequestBody(projectileId), onComplete, onError);
        }

        public static void PostFinishResearchProjectile(ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFinishResearchProjectile(ServerManager.FinishResearchProjectileRequestData.GetRequestBody(), onComplete, onError);
        }

        public static void PostFinishResearchProjectileImmediately(int hardSpend, double minutesToFinishResearch, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFinishResearchProjectileImmediately(ServerManager.FinishResearchProjectileImmediatelyRequestData.GetRequestBody(hardSpend, minutesToFinishResearch), onComplete, onError);
        }
        #endregion

        #region Map
        public static void PostUncoverCloud(int cloudId, int goldPrice, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostUncoverCloud(ServerManager.UncoverCloudRequestData.GetRequestBody(cloudId, goldPrice), onComplete, onError);
        }

        public static void PostCollectReward(int locationId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostCollectReward(locationId, onComplete, onError);
        }
        #endregion

        #region Battle
        public static void PostStartBattle(string defenderId, string notificationId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostStartBattle(StartBattleData.GetStartBattleData(defenderId, notificationId), onComplete, onError);
        }

        /// <summary>
        /// Sends this shot together with any shots whose earlier request failed.
        /// </summary>
        public static void PostFightShootProjectile(string projectileId, int projectileLevel, int combo, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ShootedProjectileData.ProjectileInfo shot = new ShootedProjectileData.ProjectileInfo();
            shot.projectileId = projectileId;
            shot.projectileLevel = projectileLevel;
            // The new shot goes to the end, after any shots put back by a failed request, so the
            // batch stays in firing order.
            _stackedShots.Add(shot);

            // The pending list is handed over rather than copied: shotsToSend owns these shots
            // from here on, and calls made while this request is in flight start a fresh list
            // instead of adding to the one being sent.
            List<ShootedProjectileData.ProjectileInfo> shotsToSend = _stackedShots;
            _stackedShots = new List<ShootedProjectileData.ProjectileInfo>();

            // combo is sent once for the whole batch, with the value of this latest call; each
            // shot carries only its id and level. A request that succeeds leaves the pending list
            // alone, so its shots are gone for good.
            ServerApi.PostFightShootProjectile(ShootedProjectileData.GetShootedProjectileData(shotsToSend, combo), onComplete,
                delegate (ErrorDataJSON error)
                {
                    // Failed shots go back at the front, ahead of any queued since, so firing
                    // order holds. Example: shot A fails and leaves the list as A; the next call
                    // with shot C sends A, then C.
                    _stackedShots.InsertRange(0, shotsToSend);
                    // The shots are put back whether or not the caller passed an error callback.
                    if (onError != null)
                    {
                        onError(error);
                    }
                });
        }

        public static void PostFightDealedDamage(int damageDealed, List<string> roomsDestroyed, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFightDealedDamage(DealedDamageData.GetRequestBody(damageDealed, roomsDestroyed), onComplete, onError);
        }

        public static void PostFightStars(int starsCount, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFightStars(GainStarsData.GetGainStarsData(starsCount), onComplete, onError);
        }

        public static void PostFightStealResources(string resourceType, int quantity, int quantityWithoutCollectors, List<BattleManager.BattleProductionRoomData> productionRoomList, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostFightStealResources(StealResourcesData.GetStealResourcesData(resourceType, quantity, quantityWithoutCollectors, productionRoomList), onComplete, onError);
        }

        public static void PostEndBattle(List<DataManager.CastleDataManager.CastleData.StorageResorcesData> resourcesList,
            List<DataManager.CastleDataManager.CastleData.StorageResorcesData> resourcesWithoutCollectorsList,
            int stars, int percent, List<BattleManager.BattleProductionRoomData> productionRoomList, List<string> roomsDestroyed,
            ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostEndBattle(EndBattleData.GetEndBattleData(resourcesList, resourcesWithoutCollectorsList, stars, percent, productionRoomList, roomsDestroyed), onComplete, onError);
        }

        public static void PostReplay(ReplayWebData replay, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostReplay(replay, onComplete, onError);
        }
        #endregion

        #region Debug
        public static void PostDebugAddGems(int amount, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostDebugAddGems(amount, onComplete, onError);
        }

        public static void PostDebugInAppPurchase(string inAppId, ServerRequestComplete onComplete = null, ServerRequestError onError = null)
        {
            ServerApi.PostDebugInAppPurchase(inAppId, onComplete, onError);
        }
        #endregion
    }

    /// <summary>
    /// Time formatting for counters and labels, and Unix ("nix") timestamps in seconds.
    /// </summary>
    public static class Time
    {
        /// <summary>
        /// The epoch is UTC, and DateTime subtraction ignores Kind, so utcTime must already be UTC;
        /// a local time would be off by the time-zone offset.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long GetNixTimestampFromUTCTime(DateTime utcTime)
        {
            // The cast drops fractions toward zero, e.g. 1.9 seconds after the epoch gives 1.
            return (long)(utcTime - UnixEpoch).TotalSeconds;
        }

        public static DateTime GetUTCTimeFromNixTimestamp(long nixTimestamp)
        {
            // The result is UTC because the epoch is; a negative timestamp gives a time before
            // 1970.
            return UnixEpoch.AddSeconds(nixTimestamp);
        }

        /// <summary>
        /// For running counters: the two largest units, the second zero-padded so the label does
        /// not jump, e.g. "2h 05m", "4m 09s", "35s".
        /// </summary>
        public static string GetFormattedTimeWith2SignificantUnitsForCounter(int seconds)
        {
            return FormatWith2SignificantUnits(seconds, true);
        }

        public static string GetFormattedTimeWith2SignificantUnitsForCounter(TimeSpan time)
        {
            // Fractions of a second are dropped, e.g. 59.9 seconds shows as 59s.
            return FormatWith2SignificantUnits((int)time.TotalSeconds, true);
        }

        /// <summary>
        /// For fixed labels: the two largest units, a zero second unit left out, e.g. "2h",
        /// "1d 3h", "4m 9s".
        /// </summary>
        public static string GetFormattedTimeWith2SignificantUnitsForDisplay(float seconds)
        {
            // The float is cut to whole seconds before formatting, as with the counter forms.
            return FormatWith2SignificantUnits((int)seconds, false);
        }

        /// <summary>
        /// Clock form: "m:ss", or "h:mm:ss" from one hour up; negative time shows as "0:00".
        /// </summary>
        public static string GetTimeToShowFromSeconds(float seconds)
        {
            // Rounding up keeps a counter off zero until time has really run out, e.g. 0.2 shows
            // as 0:01 and 59.1 as 1:00.
            int total = Mathf.Max(0, Mathf.CeilToInt(seconds));
            int hours = total / 3600;
            int minutes = (total % 3600) / 60;
            int secs = total % 60;
            if (hours > 0)
            {
                // Minutes and seconds are padded but hours are not, and hours do not wrap at a
                // day, e.g. 90061 seconds shows as 25:01:01.
                return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
            }
            return string.Format("{0}:{1:00}", minutes, secs);
        }

        private static string FormatWith2SignificantUnits(int totalSeconds, bool bPadSecondUnit)
        {
            // Negative time is shown as zero.
            if (totalSeconds < 0)
            {
                totalSeconds = 0;
            }

            // Splits into days, hours, minutes and seconds, e.g. 7509 seconds gives 0, 2, 5 and 9.
            int[] values = { totalSeconds / 86400, (totalSeconds % 86400) / 3600, (totalSeconds % 3600) / 60, totalSeconds % 60 };
            string[] units = { "d", "h", "m", "s" };

            int first = 0;
            // Skips leading zero units but stops at seconds, so zero shows as "0s" rather than an
            // empty string.
            while (first < values.Length - 1 && values[first] == 0)
            {
                first++;
            }

            // For 7509 seconds the first non-zero unit is hours, giving "2h".
            string text = values[first] + units[first];
            int second = first + 1;
            // When seconds is the first unit there is no second unit, so the text ends there.
            if (second < values.Length)
            {
                if (bPadSecondUnit)
                {
                    // Counter form for 7509 seconds gives "2h 05m", and 7200 gives "2h 00m"; the
                    // seconds are left out in both.
                    text += " " + values[second].ToString("00") + units[second];
                }
                else if (values[second] != 0)
                {
                    // Display form for 7509 seconds gives "2h 5m"; a zero second unit adds
                    // nothing.
                    text += " " + values[second] + units[second];
                }
            }
            return text;
        }
    }

    /// <summary>
    /// Encryption of the game's own save files: AES-GCM with a key derived from this project's
    /// own phrase per ECryptoKey value, stored as base64 of nonce, tag and cipher text. Text that
    /// was not written with the same key (or is not base64) fails to decrypt.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// NO_ENCRYPTION passes text through unchanged in both directions, so a file written with
        /// it has to be read with it too.
        /// </summary>
        public enum ECryptoKey
        {
            NO_ENCRYPTION,
            DEFAULT_KEY
        }

        /// <summary>
        /// Packed layout: nonce in bytes 0 to 11, tag in 12 to 27, cipher text from 28 on. Example:
        /// 10 bytes of UTF-8 text pack into 38 bytes, which is 52 base64 characters.
        /// </summary>
        private const int NonceSize = 12;
        private const int TagSize = 16;

        public static string EncryptToBase64String(string plainText, ECryptoKey key = ECryptoKey.DEFAULT_KEY)
        {
            if (key == ECryptoKey.NO_ENCRYPTION)
            {
                return plainText;
            }

            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] packed = new byte[NonceSize + TagSize + plain.Length];
            byte[] nonce = new byte[NonceSize];
            byte[] tag = new byte[TagSize];
            byte[] cipher = new byte[plain.Length];
            // A fresh random nonce per call makes the same text encrypt differently each time;
            // decryption reads the nonce back out of the packed bytes.
            RandomNumberGenerator.Fill(nonce);

            // DeriveKey returns 32 bytes, so this is AES-256; the using disposes the AesGcm
            // instance after the one call.
            using (AesGcm aes = new AesGcm(DeriveKey(key), TagSize))
            {
                // The cipher text has the same length as the plain bytes; the tag is written
                // separately and stored with it.
                aes.Encrypt(nonce, plain, cipher, tag);
            }

            // The copy order here has to match the offsets read back in DecryptFromBase64String.
            Buffer.BlockCopy(nonce, 0, packed, 0, NonceSize);
            Buffer.BlockCopy(tag, 0, packed, NonceSize, TagSize);
            Buffer.BlockCopy(cipher, 0, packed, NonceSize + TagSize, cipher.Length);
            return Convert.ToBase64String(packed);
        }

        /// <summary>
        /// Throws CryptographicException when the text was not encrypted with this key.
        /// </summary>
        public static string DecryptFromBase64String(string encryptedText, ECryptoKey key = ECryptoKey.DEFAULT_KEY)
        {
            if (key == ECryptoKey.NO_ENCRYPTION)
            {
                return encryptedText;
            }

            byte[] packed;
            try
            {
                packed = Convert.FromBase64String(encryptedText);
            }
            catch (FormatException e)
            {
                // Bad base64 is rethrown as CryptographicException so callers,
                // TryDecryptFromBase64String among them, only need to catch one exception type.
                throw new CryptographicException("Text is not encrypted with this key.", e);
            }

            // Fewer than 28 bytes cannot hold a nonce and a tag; exactly 28 bytes means empty
            // plain text and decrypts to "".
            if (packed.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("Text is not encrypted with this key.");
            }

            byte[] nonce = new byte[NonceSize];
            byte[] tag = new byte[TagSize];
            byte[] cipher = new byte[packed.Length - NonceSize - TagSize];
            byte[] plain = new byte[cipher.Length];
            Buffer.BlockCopy(packed, 0, nonce, 0, NonceSize);
            Buffer.BlockCopy(packed, NonceSize, tag, 0, TagSize);
            Buffer.BlockCopy(packed, NonceSize + TagSize, cipher, 0, cipher.Length);

            using (AesGcm aes = new AesGcm(DeriveKey(key), TagSize))
            {
                // Decrypt checks the tag and throws a CryptographicException on a wrong key or
                // changed bytes, so no plain text is returned then.
                aes.Decrypt(nonce, cipher, tag, plain);
            }
            return Encoding.UTF8.GetString(plain);
        }

        public static bool TryDecryptFromBase64String(string encryptedText, ECryptoKey key, out string decryptedText)
        {
            try
            {
                // Only CryptographicException is turned into false with an empty string; anything
                // else thrown below still reaches the caller.
                decryptedText = DecryptFromBase64String(encryptedText, key);
                return true;
            }
            catch (CryptographicException)
            {
                decryptedText = string.Empty;
                return false;
            }
        }

        private static byte[] DeriveKey(ECryptoKey key)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // The key is the SHA-256 hash of a fixed phrase joined with the enum name, so each
                // ECryptoKey value gets its own key, and renaming an enum value changes its key
                // and makes text encrypted under the old name unreadable.
                return sha.ComputeHash(Encoding.UTF8.GetBytes("castle-game save files/" + key.ToString()));
            }
        }
    }

    /// <summary>
    /// Calls into the platform's own API; off the platform they do nothing.
    /// </summary>
    public static class Native
    {
        /// <summary>
        /// The Android activity the game runs in, reached through the engine's Java bridge.
        /// </summary>
        public static class Android
        {
            public static string GetIntentExtraString(string key)
            {
                if (Application.platform != RuntimePlatform.Android)
                {
                    // Off Android the result is null, the same as for a missing extra.
                    return null;
                }
                // Gets the current intent from the activity; the using releases the intent's Java
                // reference once the extra is read.
                using (AndroidJavaObject intent = GetActivity().Call<AndroidJavaObject>("getIntent"))
                {
                    // getStringExtra gives null for a missing key, which arrives in C# as null.
                    return intent.Call<string>("getStringExtra", key);
                }
            }

            /// <summary>
            /// Replaces the activity's intent with an empty one, so its extras are read only once.
            /// </summary>
            public static void ClearIntentData()
            {
                if (Application.platform != RuntimePlatform.Android)
                {
                    return;
                }
                // A new empty Intent has no extras, so afterwards GetIntentExtraString returns
                // null for every key.
                GetActivity().Call("setIntent", new AndroidJavaObject("android.content.Intent"));
            }

            public static void MoveTaskToBack()
            {
                if (Application.platform != RuntimePlatform.Android)
                {
                    return;
                }
                // moveTaskToBack with true sends the whole task to the background instead of
                // finishing the activity; the bool it returns is not used.
                GetActivity().Call<bool>("moveTaskToBack", true);
            }

            private static AndroidJavaObject GetActivity()
            {
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    // currentActivity is the static field where the engine's Android player keeps
                    // its activity; the class handle is disposed while the activity reference is
                    // returned.
                    return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }
            }
        }
    }

    /// <summary>
    /// Standard-library additions; nothing of it is used by the game.
    /// </summary>
    public static class MoreStandard
    {
    }

    public static class Directory
    {
        public static void CreateDirectory(string path)
        {
            // Creates missing parent folders as well and does nothing when the folder already
            // exists, as System.IO does.
            System.IO.Directory.CreateDirectory(path);
        }
    }

    public static class File
    {
        /// <summary>
        /// The file's text, decrypted with the default key when bEncrypted; null when the file is
        /// missing or does not decrypt.
        /// </summary>
        public static string ReadStringFromFile(string path, bool bEncrypted)
        {
            if (!System.IO.File.Exists(path))
            {
                // A missing file gives null, the same as a file that fails to decrypt, so callers
                // cannot tell the two apart.
                return null;
            }

            string text = System.IO.File.ReadAllText(path);
            if (!bEncrypted)
            {
                return text;
            }

            string decrypted;
            // Decrypts only with DEFAULT_KEY, so a file written with another key comes back as
            // null.
            return Crypto.TryDecryptFromBase64String(text, Crypto.ECryptoKey.DEFAULT_KEY, out decrypted) ? decrypted : null;
        }
    }

    public static class Color
    {
        public static UnityEngine.Color Color256(int r, int g, int b)
        {
            // Maps 0 to 255 onto 0 to 1 with full alpha, e.g. (255, 128, 0) gives about (1, 0.502,
            // 0); values are not clamped.
            return new UnityEngine.Color(r / 255.0f, g / 255.0f, b / 255.0f, 1.0f);
        }

        /// <summary>
        /// Luminance grey (Rec. 601 weights), alpha kept.
        /// </summary>
        public static UnityEngine.Color GetGrayscale(UnityEngine.Color color)
        {
            // The weights sum to 1, so white stays 1 and black stays 0; pure red gives 0.299.
            float grey = 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
            return new UnityEngine.Color(grey, grey, grey, color.a);
        }

        /// <summary>
        /// Adds to the HSV value (brightness) and keeps hue, saturation and alpha: the value is the
        /// largest channel, so all channels scale by the same factor.
        /// </summary>
        public static UnityEngine.Color SetHSV_AddValue(UnityEngine.Color color, float fValueToAdd)
        {
            float value = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            float newValue = Mathf.Clamp01(value + fValueToAdd);
            // Black has no hue to keep, so it becomes a grey of the new value; the factor below
            // would divide by zero.
            if (value <= 0.0f)
            {
                return new UnityEngine.Color(newValue, newValue, newValue, color.a);
            }
            // Example: (0.5, 0.25, 0) plus 0.25 has value 0.5 rising to 0.75, factor 1.5, giving
            // (0.75, 0.375, 0). A negative amount darkens, and a clamp to 0 gives black.
            float factor = newValue / value;
            return new UnityEngine.Color(color.r * factor, color.g * factor, color.b * factor, color.a);
        }
    }

    public static class LayerUtils
    {
        public static int LayerIndexToMask(int layerIndex)
        {
            // Layer indices run from 0 to 31, e.g. 8 gives 256; C# uses only the low five bits of
            // a shift count, so 32 gives 1.
            return 1 << layerIndex;
        }

        /// <summary>
        /// The first camera that draws any layer of the mask, or null.
        /// </summary>
        public static Camera GetLayerCamera(int layerMask)
        {
            // Camera.allCameras lists the enabled cameras, and its order decides which of several
            // matching cameras is returned.
            foreach (Camera camera in Camera.allCameras)
            {
                // Any shared layer counts as a match; a mask of 0 matches no camera and the result
                // is null.
                if ((camera.cullingMask & layerMask) != 0)
                {
                    return camera;
                }
            }
            return null;
        }
    }
}
