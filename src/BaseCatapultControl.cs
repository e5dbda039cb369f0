/*
 * Drives a drag-to-aim catapult: press and drag callbacks from the arm's GUIWidgetInput aim the
 * shot, and Update advances a state machine that swings the arm, launches the loaded projectile
 * and brings the arm back for reloading. While TARGETING, each drag frame reflects the pull point
 * through PivotPosition into ShootingDirection. From that it derives the launch velocity and the
 * arm angle, and redraws the BaseTrajectoryLineControl preview. A DROP switches to SHOOTING;
 * Update then animates the arm and, once ReleaseTime has passed, detaches and fires the
 * projectile, raises the fired and save events and moves to RELOADING. LoadCatapultWithAmmoType
 * puts a new projectile on the arm and sets LOADED.
 */
using System;
using UnityEngine;

public class BaseCatapultControl : MonoBehaviour
{
	public class CatapultEvents
	{
		public enum EventType
		{
			LOADED,
			START_TARGETING,
			LAUNCH_PROJECTILE
		}
	}

	public delegate void ProjectileFiredEvent(GameObject projectileRef);

	public delegate void CatapultLoadedWithProjectileEvent(GameObject projectileGO, ProjectileManager.BaseProjectileData projectileData);

	public delegate void CatapultDragStartEvent();

	public delegate void AddFiredProjectile(ProjectileManager.BaseProjectileData ProjectileData);

	/// <summary>
	/// The usual cycle is EMPTY, LOADED, TARGETING, SHOOTING, RELOADING, and RELOADING ends in
	/// LOADED or EMPTY depending on whether a projectile is still on the arm; RepeatShoot jumps
	/// from LOADED straight to SHOOTING.
	/// </summary>
	public enum CatapultState
	{
		EMPTY,
		LOADED,
		TARGETING,
		SHOOTING,
		RELOADING,
		MOVE
	}

	public GameObject Arm;

	public GameObject HelperArm;

	public GameObject TouchPoint;

	public Transform PivotPosition;

	public Transform ShootingDirection;

	public Transform TouchFieldPivot;

	public Transform ProjectileSpawnPosition;

	public AnimationCurve ArmReturningCurve;

	private ProjectileManager.BaseProjectileData _CurrentProjectileData;

	private GameObject CurrentProjectile;

	/// <summary>
	/// Starts as EMPTY, its default value, so Update requests a projectile from the first frame.
	/// </summary>
	private CatapultState _state;

	/// <summary>
	/// Arm angle in degrees at release, taken from the aim direction; the SHOOTING swing ends at it
	/// and RepeatShoot reuses the last value.
	/// </summary>
	private float ReleaseArmRotation;

	/// <summary>
	/// Real-time seconds counted by both SHOOTING and RELOADING; it is reset to zero when each
	/// phase ends, so one animation never inherits the other's partial count.
	/// </summary>
	private float releaseTime;

	public BaseTrajectoryLineControl Trajectory;

	public AnimationCurve ReleaseForceCurve;

	private Color currentProjColor;

	public float LoadedArmRotationConstraint = 80f;

	public float ReleaseRotationConstraint = 10f;

	public float ReleaseForceMultiplier = 2f;

	public float ReleaseTime = 0.3f;

	public float TouchFieldRadius = 3f;

	public float TouchFieldRadiusMin = 2f;

	/// <summary>
	/// Angle the next swing starts from; set by the drag wind-up and, after each swing, from the
	/// arm's actual rotation.
	/// </summary>
	private float CurrentArmRotation = 10f;

	/// <summary>
	/// Set by the first completed drag; until then RepeatShoot refuses, since there is no earlier
	/// aim to repeat.
	/// </summary>
	private bool _bCanRepeatShoot;

	private const float fCatapultMoveSpeed = 10f;

	private const float fCatapultMinDistance = 40f;
	
	/// <summary>
	/// Each event starts with an empty handler, so it can be invoked without a null check even when
	/// nothing has subscribed.
	/// </summary>
	public event ProjectileFiredEvent OnProjectileFired = delegate(GameObject a)
	{
	};

	public event CatapultLoadedWithProjectileEvent OnCatapultLoadedWithProjectile = delegate(GameObject a, ProjectileManager.BaseProjectileData b)
	{
	};

	public event CatapultDragStartEvent OnCatapultDragStart = delegate()
	{
	};

	public event AddFiredProjectile SaveProjectile = delegate(ProjectileManager.BaseProjectileData a)
	{
	};

	private void Start()
	{
		if (Arm != null)
		{
			GUIWidgetInput component = Arm.GetComponent<GUIWidgetInput>();
			if (component != null)
			{
				// OnDestroy removes these same two handlers, so the input component does not call
				// back into a destroyed catapult.
				component.onPress += OnArmPress;
				component.onDragDrop += OnArmDragDrop;
			}
		}
		// The touch marker stays hidden until a drag starts targeting.
		TouchPoint.SetActive(false);
	}

	private void OnDestroy()
	{
		if (Arm != null)
		{
			GUIWidgetInput component = Arm.GetComponent<GUIWidgetInput>();
			if (component != null)
			{
				component.onPress -= OnArmPress;
				component.onDragDrop -= OnArmDragDrop;
			}
		}
	}

	private void OnArmPress(GUIWidgetInput.PressDesc pressDesc)
	{
		// Only a press on a loaded catapult with projectile data raises the drag-start event;
		// presses while aiming, shooting or reloading are ignored.
		if (pressDesc.pressState == GUIWidgetInput.PressDesc.PressState.PRESS && _state == CatapultState.LOADED && _CurrentProjectileData != null)
		{
			OnCatapultDragStart();
		}
	}

	private void OnArmDragDrop(GUIWidgetInput.DragDesc dragDesc)
	{
		switch (dragDesc.dragState)
		{
		case GUIWidgetInput.DragDesc.DragState.DRAG_START:
			// A drag is accepted only on a loaded catapult during battle; otherwise the DRAG and
			// DROP cases also do nothing, because they require TARGETING.
			if (_state == CatapultState.LOADED && _CurrentProjectileData != null && Singleton.BattleManager.isBattleInProgress())
			{
				ChangeCatapultState(CatapultState.TARGETING);
				TouchPoint.SetActive(true);
				Trajectory.ActivateNodes(true, false);
				// The color is only stored here; the trajectory applies it to dots it creates
				// afterwards.
				Trajectory.SetNodesColor(currentProjColor);
				AudioClip sound = SoundManager.Load("fxGameCatapultPull");
				SoundManager.PlaySFX(sound);
			}
			break;
		case GUIWidgetInput.DragDesc.DragState.DRAG:
			if (_state != CatapultState.TARGETING || _CurrentProjectileData == null || !Singleton.BattleManager.isBattleInProgress())
			{
				break;
			}
			Vector3 dragOffset = dragDesc.v3PositionWorld - TouchFieldPivot.position;
			Vector3 pullPoint;
			// Inside the touch radius the finger position is used as is; outside it, the point is
			// pulled back onto the circle of that radius around TouchFieldPivot along the same
			// direction, keeping the finger's z.
			if (dragOffset.magnitude < TouchFieldRadius)
			{
				pullPoint = dragDesc.v3PositionWorld;
			}
			else
			{
				pullPoint = calculatePositionOnCircle(TouchFieldPivot.position, new Vector3(TouchFieldPivot.position.x, TouchFieldPivot.position.y + TouchFieldRadius, TouchFieldPivot.position.z), dragDesc.v3PositionWorld);
				pullPoint.z = dragDesc.v3PositionWorld.z;
			}
			// The pull point is held no further right than the touch-field pivot and no higher
			// than the arm pivot.
			if (pullPoint.x > TouchFieldPivot.position.x)
			{
				pullPoint.x = TouchFieldPivot.position.x;
			}
			if (pullPoint.y > PivotPosition.position.y)
			{
				pullPoint.y = PivotPosition.position.y;
			}
			// Reflects the pull point through PivotPosition, so a pull below and left of the pivot
			// aims above and right; the next line raises the aim length to at least
			// TouchFieldRadiusMin.
			ShootingDirection.position = -(pullPoint - PivotPosition.position) + PivotPosition.position;
			ShootingDirection.localPosition = ShootingDirection.localPosition.normalized * Mathf.Max(ShootingDirection.localPosition.magnitude, TouchFieldRadiusMin);
			// Unsigned angle in degrees, 0 to 180, between local +x and the aim direction in x/y.
			ReleaseArmRotation = Vector3.Angle(new Vector3(1f, 0f, 0f), new Vector3(ShootingDirection.localPosition.x, ShootingDirection.localPosition.y, 0f));
			// Force factor t = (length - TouchFieldRadiusMin) / (TouchFieldRadius -
			// TouchFieldRadiusMin); with the defaults 2 and 3, a length of 2.5 gives t = 0.5,
			// which ReleaseForceCurve maps to a strength scaled by ReleaseForceMultiplier. The
			// multiplier read here is the one UpdateTrajectory set on the previous drag frame.
			Vector2 releaseVelocity = ShootingDirection.localPosition.normalized * ReleaseForceCurve.Evaluate((ShootingDirection.localPosition.magnitude - TouchFieldRadiusMin) / (TouchFieldRadius - TouchFieldRadiusMin)) * ReleaseForceMultiplier;
			// The projectile adjusts the velocity for its own gravity scale; Update repeats the
			// same calculation at launch.
			releaseVelocity = CurrentProjectile.GetComponent<AttributeProjectile>().RecalculateVelocityWithNewGravityScale(releaseVelocity);
			Trajectory.UpdateTrajectory(base.gameObject, PivotPosition.position, releaseVelocity, CurrentProjectile.GetComponent<AttributeProjectile>());
			// The preview is computed from PivotPosition, then shifted by the arm-to-pivot offset
			// and by the arm tip rotated to the release angle: armTipOffset is (0, armLength)
			// rotated by ReleaseArmRotation, e.g. 90 degrees with armLength 2 gives (-2, 0).
			float armLength = PivotPosition.position.y - Arm.transform.position.y;
			Vector3 armTipOffset = new Vector3();
			armTipOffset.y = Mathf.Cos(ReleaseArmRotation * ((float)Math.PI / 180f)) * armLength;
			armTipOffset.x = (0f - Mathf.Sin(ReleaseArmRotation * ((float)Math.PI / 180f))) * armLength;
			armTipOffset.z = 0f;
			Trajectory.AddVectorToLocalPosition(-(PivotPosition.localPosition - Arm.transform.localPosition));
			Trajectory.AddVectorToLocalPosition(armTipOffset);
			TouchPoint.transform.position = ShootingDirection.position - 3f * ShootingDirection.localPosition;
			TouchPoint.transform.position = dragDesc.v3PositionWorld;
			// Wind-up angle is the release angle plus up to 60 degrees of curve strength, clamped
			// between ReleaseRotationConstraint and LoadedArmRotationConstraint; e.g. release 30
			// with curve 0.5 gives 60, while release 50 with curve 1 gives 110 and is clamped to
			// 80.
			float loadedArmRotation = ReleaseArmRotation + 60f * ReleaseForceCurve.Evaluate((ShootingDirection.localPosition.magnitude - TouchFieldRadiusMin) / (TouchFieldRadius - TouchFieldRadiusMin));
			if (loadedArmRotation > LoadedArmRotationConstraint)
			{
				loadedArmRotation = LoadedArmRotationConstraint;
			}
			else if (loadedArmRotation < ReleaseRotationConstraint)
			{
				loadedArmRotation = ReleaseRotationConstraint;
			}
			Arm.transform.rotation = Quaternion.Euler(0f, 0f, loadedArmRotation);
			// Saved so the SHOOTING swing starts from this wind-up angle.
			CurrentArmRotation = loadedArmRotation;
			break;
		case GUIWidgetInput.DragDesc.DragState.DROP:
			if (_state == CatapultState.TARGETING && _CurrentProjectileData != null && Singleton.BattleManager.isBattleInProgress())
			{
				// From now on RepeatShoot may fire again along this same ShootingDirection.
				_bCanRepeatShoot = true;
				ChangeCatapultState(CatapultState.SHOOTING);
				TouchPoint.SetActive(false);
				// Hides the preview but keeps it as the last shot line; the live dots are handed
				// over rather than hidden.
				Trajectory.ActivateNodes(false, true);
				AudioClip sound2 = SoundManager.Load("fxGameCatapultDrop");
				SoundManager.PlaySFX(sound2);
			}
			break;
		case GUIWidgetInput.DragDesc.DragState.DRAG_CANCEL:
			// Cancel always goes to RELOADING whatever the state, drops the preview without
			// storing it, and restores camera input only if the camera manager chain exists.
			ChangeCatapultState(CatapultState.RELOADING);
			TouchPoint.SetActive(false);
			Trajectory.ActivateNodes(false, false);
			if (Singleton.IsValid && Singleton.CameraManager != null && Singleton.CameraManager.BattleSceneCameraOperator != null)
			{
				Singleton.CameraManager.BattleSceneCameraOperator.BlockCameraInput(false);
			}
			break;
		}
	}

	private void Update()
	{
		switch (_state)
		{
		case CatapultState.EMPTY:
			// Asked on every frame while empty; LoadCatapultWithAmmoType is what sets LOADED.
			Singleton.CatapultManager.RequestProjectileToLoad();
			break;
		case CatapultState.LOADED:
			// LOADED and TARGETING raise their event on every frame they last, not only on entry.
			Singleton.SiEventManager.RaiseSiEvent(CatapultEvents.EventType.LOADED);
			break;
		case CatapultState.TARGETING:
			Singleton.SiEventManager.RaiseSiEvent(CatapultEvents.EventType.START_TARGETING);
			break;
		case CatapultState.SHOOTING:
			// Lerps from the wind-up angle to the release angle over ReleaseTime real seconds,
			// using the time before this frame's increment; e.g. with ReleaseTime 0.3 and 0.15 s
			// elapsed the arm is halfway.
			Arm.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.LerpAngle(CurrentArmRotation, ReleaseArmRotation, Mathf.Clamp01(releaseTime / ReleaseTime)));
			releaseTime += Singleton.TimeMachine.deltaTimeReal;
			if (releaseTime > ReleaseTime)
			{
				Arm.transform.rotation = Quaternion.Euler(0f, 0f, ReleaseArmRotation);
				BaseProjectile component = CurrentProjectile.GetComponent<BaseProjectile>();
				if (component != null)
				{
					Vector2 vector = ShootingDirection.localPosition.normalized * ReleaseForceCurve.Evaluate((ShootingDirection.localPosition.magnitude - TouchFieldRadiusMin) / (TouchFieldRadius - TouchFieldRadiusMin)) * ReleaseForceMultiplier;
					vector = CurrentProjectile.GetComponent<AttributeProjectile>().RecalculateVelocityWithNewGravityScale(vector);
					// Reparenting to the catapult's parent detaches the projectile from the arm
					// before it receives its velocity and spin.
					CurrentProjectile.transform.parent = base.transform.parent;
					component.ApplyVelocityAndRotation(vector, 360f);
					component.OnProjectileReleased();
					OnProjectileFired(CurrentProjectile);
					SaveProjectile(_CurrentProjectileData);
					// Clearing the reference makes RELOADING end in EMPTY, which requests the next
					// projectile.
					CurrentProjectile = null;
				}
				releaseTime = 0f;
				// The return swing starts from the arm's actual angle.
				CurrentArmRotation = Arm.transform.rotation.eulerAngles.z;
				Singleton.SiEventManager.RaiseSiEvent(CatapultEvents.EventType.LAUNCH_PROJECTILE);
				ChangeCatapultState(CatapultState.RELOADING);
			}
			break;
		case CatapultState.RELOADING:
			releaseTime += Singleton.TimeMachine.deltaTimeReal;
			// Swings the arm back to LoadedArmRotationConstraint over a fixed 0.2 real seconds.
			Arm.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.LerpAngle(CurrentArmRotation, LoadedArmRotationConstraint, Mathf.Clamp01(releaseTime / 0.2f)));
			if (releaseTime > 0.2f)
			{
				CurrentArmRotation = Arm.transform.rotation.eulerAngles.z;
				releaseTime = 0f;
				// A projectile still on the arm, for example after a cancelled drag, returns to
				// LOADED without a new load.
				if (CurrentProjectile == null)
				{
					ChangeCatapultState(CatapultState.EMPTY);
				}
				else
				{
					ChangeCatapultState(CatapultState.LOADED);
				}
			}
			break;
		case CatapultState.MOVE:
			Usefull.MoveLocalPosition(base.gameObject, fCatapultMoveSpeed * Singleton.TimeMachine.deltaTimeGame);
			CheckDistanceAndMoveCatapult();
			break;
		}
		if (_state == CatapultState.EMPTY && Singleton.GameManager.GetState() == GameManager.EGameState.GAME_IN_PROGRESS)
		{
			CheckDistanceAndMoveCatapult();
		}
	}

	private void CheckDistanceAndMoveCatapult()
	{
		bool bMoveDisabled = true;
		if (bMoveDisabled)
		{
			return;
		}
		if (Singleton.CastleManager.myCastle == null)
		{
			return;
		}
		float distanceToCastle = Singleton.CastleManager.myCastle.GetLeftBoundOfCastle() - base.gameObject.transform.position.x;
		if (distanceToCastle > fCatapultMinDistance)
		{
			ChangeCatapultState(CatapultState.MOVE);
		}
		else if (_state == CatapultState.MOVE)
		{
			ChangeCatapultState(CatapultState.EMPTY);
		}
	}

	private void ChangeCatapultState(CatapultState newState)
	{
		_state = newState;
	}

	/// <summary>
	/// Fires again along the last aim without a drag. It needs an earlier completed drag and a
	/// LOADED catapult, and otherwise shows one of two red messages. SHOOTING then reuses the
	/// stored ShootingDirection and ReleaseArmRotation, swinging from CurrentArmRotation.
	/// </summary>
	public void RepeatShoot()
	{
		if (!_bCanRepeatShoot)
		{
			Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_12"), Color.red);
		}
		else if (_state != CatapultState.LOADED)
		{
			Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_11"), Color.red);
		}
		else
		{
			ChangeCatapultState(CatapultState.SHOOTING);
			AudioClip sound = SoundManager.Load("fxGameCatapultDrop");
			SoundManager.PlaySFX(sound);
		}
	}

	/// <summary>
	/// Projects the point line onto the circle centred at center whose radius is the x/y distance
	/// from center to currentPos; scale works out to radius / distance. E.g. center (0,0),
	/// currentPos (0,3), line (6,8): radius 3, distance 10, result (1.8, 2.4). z is returned as 0
	/// and the caller restores it.
	/// </summary>
	private Vector3 calculatePositionOnCircle(Vector3 center, Vector3 currentPos, Vector3 line)
	{
		Vector3 vector = center - currentPos;
		float radius = Mathf.Sqrt(vector.x * vector.x + vector.y * vector.y);
		float num2 = -1f * radius * radius;
		float lineLengthSquared = (line.x - center.x) * (line.x - center.x) + (line.y - center.y) * (line.y - center.y);
		float scale = Mathf.Sqrt((-4f * lineLengthSquared) * num2) / (2f * lineLengthSquared);
		float x = (line.x - center.x) * scale + center.x;
		float y = (line.y - center.y) * scale + center.y;
		return new Vector3(x, y, 0f);
	}

	private float CalculateAngle(Vector3 posOnCircle)
	{
		Vector3 vector = new Vector3(posOnCircle.x - Arm.transform.position.x, posOnCircle.y - Arm.transform.position.y, 0f);
		Vector3 from = new Vector3();
		if (vector.y < 0f)
		{
			from = new Vector3(-0.5f, 0f, 0f);
			return Vector3.Angle(from, vector) + 180f;
		}
		from = new Vector3(0.5f, 0f, 0f);
		return Vector3.Angle(from, vector);
	}

	/// <summary>
	/// Replaces any projectile on the arm with a new instance of the prefab named by data.PrefabId,
	/// parented to the arm so it follows the wind-up and swing. The data is kept for the drag
	/// checks and the save event, and the new projectile is registered for replay recording.
	/// </summary>
	public void LoadCatapultWithAmmoType(ProjectileManager.BaseProjectileData data)
	{
		if (CurrentProjectile != null)
		{
			UnityEngine.Object.Destroy(CurrentProjectile);
		}
		// The preview color is taken here and handed to the trajectory at the next drag start.
		currentProjColor = data.GetProjectileBackgroundSpriteColor();
		CurrentProjectile = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Castle/Projectiles/" + data.PrefabId) as GameObject);
		CurrentProjectile.transform.parent = Arm.transform;
		CurrentProjectile.transform.position = ProjectileSpawnPosition.position;
		CurrentProjectile.transform.localRotation = Quaternion.identity;
		CurrentProjectile.GetComponent<BaseProjectile>().SetParams(data);
		CurrentProjectile.GetComponent<BaseProjectile>().ActivateProjectile(false);
		CurrentProjectile.GetComponent<BaseProjectile>().OnProjectileLoadedOnCatapult();
		_CurrentProjectileData = data;
		OnCatapultLoadedWithProjectile(CurrentProjectile, data);
		ChangeCatapultState(CatapultState.LOADED);
		RegisterProjectileForReplay(CurrentProjectile, data);
	}

	/// <summary>
	/// Plays DRAG_START, DRAG and DROP at one position in a single call; the usual state checks
	/// apply, so it only fires from a loaded catapult during battle.
	/// </summary>
	public void TutorialSkipFakeCatapultControl(Vector3 fakedDragPosition)
	{
		GUIWidgetInput.DragDesc dragDesc = new GUIWidgetInput.DragDesc();
		dragDesc.go = base.gameObject;
		dragDesc.dragState = GUIWidgetInput.DragDesc.DragState.DRAG_START;
		dragDesc.v3DragDeltaWorld = Vector3.zero;
		dragDesc.v3PositionWorld = fakedDragPosition;
		OnArmDragDrop(dragDesc);
		dragDesc.dragState = GUIWidgetInput.DragDesc.DragState.DRAG;
		OnArmDragDrop(dragDesc);
		dragDesc.dragState = GUIWidgetInput.DragDesc.DragState.DROP;
		OnArmDragDrop(dragDesc);
	}

	/// <summary>
	/// Attaches a replay recorder to the projectile, seeded with its starting depth and an event
	/// type resolved from the projectile data.
	/// </summary>
	public void RegisterProjectileForReplay(GameObject projectileObject, ProjectileManager.BaseProjectileData data)
	{
		ProjectileEventReplayRecorder projectileEventReplayRecorder = projectileObject.AddComponent<ProjectileEventReplayRecorder>();
		ReplayManager.ProjectileReplayEvent projectileReplayEvent = new ReplayManager.ProjectileReplayEvent();
		projectileReplayEvent.zPosition = projectileObject.transform.position.z;
		projectileReplayEvent.EventType = projectileReplayEvent.ResolveProjectileEventType(data);
		projectileEventReplayRecorder.Init(projectileReplayEvent);
		projectileEventReplayRecorder.SetProjectileSpriteRef(projectileObject.GetComponent<BaseProjectile>().projectileSprite);
	}

	public CatapultState GetCatapultState()
	{
		return _state;
	}
}
