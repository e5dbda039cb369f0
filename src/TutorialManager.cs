/*
 * Runs a scripted first-run tutorial as a state machine whose states are the ETutorialState
 * values. Update ticks the machine, and OnProcessStateAndPhase reacts to each state's INIT,
 * PROGRESS and DEINIT phases by showing dialogs, a mask, an arrow or a hand over game controls.
 * Input callbacks call SetState to move on: tutorial button clicks, castle room events, ammo
 * production events, projectile hits, camera, battle and account callbacks, and scene loads.
 * SetState saves each step to the profile and the server before switching, and a later start maps
 * that saved step to a checkpoint through ResolveKeyTutorialStateToStartFrom. Castle and ammo
 * handlers are attached when the main scene finishes loading and removed when any scene begins
 * loading, and steps that cross a scene change wait in WAIT_FOR_SCENE_CHANGE states that
 * OnSceneLoad advances. A skip mode replays clicks on the exposed controls until a chosen state is
 * reached.
 */
using UnityEngine;

public class TutorialManager : BaseControlContainer
{
	/// <summary>
	/// Role tags carried by TutorialControl components. GetTutorialControl finds a scene control by
	/// its tag, and OnTutorialButtonClick compares a clicked button's tag with the one the current
	/// state waits for before advancing, so clicks on any other control are ignored.
	/// </summary>
	public enum ETutorialControlType
	{
		TUT_CREATE_NAME_BUTTON = 0,
		TUT_SHOP_BUTTON,
		TUT_SHOP_CROSSBOW_ROOM_BUTTON,
		TUT_ACCEPT_ROOM_PLACEMENT_BUTTON,
		TUT_BOOST_ROOM_CONSTRUCTION_BUTTON,
		TUT_CONFIRM_CANTOR_PAY_BUTTON,
		TUT_ARMORY_BUTTON,
		TUT_FAST_PROJECTILE_BUTTON,
		TUT_BOOST_AMMO_PRODUCTION_BUTTON,
		TUT_MAP_BUTTON,
		TUT_MAP_ENEMY_BUTTON,
		TUT_MAP_ATTACK_BUTTON,
		TUT_BATTLE_START_BUTTON,
		TUT_BATTLE_QUICK_SHOT_BUTTON,
		TUT_MAP_MY_CASTLE_BUTTON,
		TUT_SHOP_FORTIFICATION_ROOM_BUTTON,
		MESSAGE_BUTTON,
		TUT_BATTLE_AMMO_BUTTON,
		TUT_UPGRADE_ROOM_BUTTON,
		TUT_UPGRADE_CONFIRM_BUTTON,
		TUT_ACHIEVEMENTS_BUTTON,
	};

	/// <summary>
	/// Tutorial steps. Each value is cast to int, stored in the profile's currentTutorialState and
	/// posted to the server, so a saved number keeps its meaning only while the values stay in this
	/// order. Play order is not the declaration order; it is set by the SetState calls, for example
	/// DIALOG_BOX_21 comes after CONFIRM_CANTOR_PAYMENT_1 and DIALOG_BOX_22 after DIALOG_BOX_20.
	/// </summary>
	public enum ETutorialState
	{
		TUTORIAL_INIT = 0,
		TUTORIAL_END,

		FIRST_TIME_PREPARE_FOR_TUTORIAL,
		DIALOG_BOX_1,
		LOGIN_WINDOW,
		DIALOG_BOX_2,
		DIALOG_BOX_3,
		DIALOG_BOX_4,
		DIALOG_BOX_5,
		DIALOG_BOX_6,
		OPEN_SHOP_1,
		SELECT_SHOP_ROOM_1,
		PLACE_ROOM_1,
		SELECT_CROSSBOW_ROOM,
		WAIT_FOR_ROOM_FINISH_1,
		CONFIRM_CANTOR_PAYMENT_1,
		DIALOG_BOX_21,
		OPEN_SHOP_2,
		SELECT_SHOP_ROOM_2,
		PLACE_ROOM_2,
		SELECT_FORTIFICATION_ROOF,
		WAIT_FOR_ROOM_FINISH_2,
		CONFIRM_CANTOR_PAYMENT_2,
		DIALOG_BOX_7,
		SHOTS_FIRED_1,
		SHOTS_FIRED_2,
		DIALOG_BOX_8,
		ENEMY_CATAPULT,
		CROSSBOW_ROOM_ATTACKS,
		ENEMY_CATAPULT_DESTROYED,
		DIALOG_BOX_9,
		DIALOG_BOX_10,
		DIALOG_BOX_11,
		DIALOG_BOX_12,
		DIALOG_BOX_13,
		DIALOG_BOX_14,
		SELECT_AMMO_FORGE_1,
		SELECT_AMMO_OPTION_1,
		SELECT_AMMO_PRODUCTION_1,
		WAIT_FOR_AMMO_FINISH_1,
		CONFIRM_CANTOR_PAYMENT_3,
		DIALOG_BOX_15,
		DIALOG_BOX_16,
		SELECT_MAP_BUTTON_1,
		WAIT_FOR_SCENE_CHANGE_1,
		SELECT_MAP_ENEMY_1,
		SELECT_ATTACK_BUTTON_1,
		WAIT_FOR_SCENE_CHANGE_2,
		SELECT_AMMO_1,
		PULL_CATAPULT,
		DESTROY_ARCHER,
		SELECT_QUICK_SHOT_BUTTON,
		WAIT_FOR_SCENE_CHANGE_3,
		DIALOG_BOX_17,
		DIALOG_BOX_18,
		SELECT_MY_CASTLE_BUTTON,
		WAIT_FOR_SCENE_CHANGE_4,
		DIALOG_BOX_19,
		DIALOG_BOX_20,
		DIALOG_BOX_22,
		GOOGLE_ANDROID_ACCOUNT_CHECK,
		GOOGLE_ANDROID_SNAPSHOT_CHECK,
		SELECT_THRONE_ROOM_1,
		SELECT_UPGRADE_BUTTON_1,
		CONFIRM_UPGRADE_1,
		SELECT_THRONE_ROOM_2,
		WAIT_FOR_ROOM_FINISH_3,
		CONFIRM_CANTOR_PAYMENT_4,
		DIALOG_BOX_23,
		DIALOG_BOX_24,
		SELECT_ACHIEVEMENTS_BUTTON,
		WAIT_FOR_ACHIEVEMENT_WINDOW_CLOSE,
		DIALOG_BOX_25,
		/// <summary>
		/// Not a playable step: its value is the state count handed to the StateMachine
		/// constructor, and CheckAllTutorialStateConditions returns false for it.
		/// </summary>
		__TUTORIAL_STATE_COUNT
	};

	/// <summary>
	/// maskButton blocks the screen behind dialogs and is also the click target that advances
	/// dialog steps, because Start hooks its onClick to OnTutorialButtonClick. Some steps check for
	/// the name "maskButton" to tell a mask tap from a press on an exposed control.
	/// </summary>
	[SerializeField] public GameObject maskButton;
	[SerializeField] public GameObject dialogBox;
	[SerializeField] public GameObject enemyDialogBox;
	/// <summary>
	/// One arrow is shared by all exposed targets. Exposing a control or a room re-points it
	/// through FollowObjectOnScene, and unexposing points it at null and deactivates it, so only
	/// one target can carry the arrow at a time.
	/// </summary>
	[SerializeField] public GameObject arrowIco;
	/// <summary>
	/// firstPlanNode is the render-priority reference an exposed control is moved to, so the
	/// control draws above the mask while the rest of the screen stays covered.
	/// </summary>
	[SerializeField] public GameObject firstPlanNode;
	[SerializeField] public GameObject secondPlanNode;
	[SerializeField] public GameObject handControl;
	/// <summary>
	/// ResetTutorial moves bottomAnchor to the bottom edge of the scene, half the scene height
	/// below the origin.
	/// </summary>
	[SerializeField] public GameObject bottomAnchor;
	/// <summary>
	/// These prefabs are instantiated during the scripted castle attack: the enemy catapult in
	/// ENEMY_CATAPULT, crossbow bolts in CROSSBOW_ROOM_ATTACKS, and enemy shots in SHOTS_FIRED_1
	/// and SHOTS_FIRED_2.
	/// </summary>
	[SerializeField] public GameObject EnemyCatapultPrefab;
	[SerializeField] public GameObject TutorialCrossbowBoltPrefab;
	[SerializeField] public GameObject TutoriaEnemyFastProjectilePrefab;
	
	/// <summary>
	/// Null means no tutorial is running. StartTutorialStateMachine creates it and ResetTutorial
	/// drops it. OnSceneLoad starts a new one only while this is null, so a running machine
	/// survives scene changes until the application-start scene resets it.
	/// </summary>
	private StateMachine _stateMachine = null;
	/// <summary>
	/// Holds the on-screen hint text shown by PULL_CATAPULT, DESTROY_ARCHER and
	/// SELECT_QUICK_SHOT_BUTTON so each state's DEINIT can delete it. Each of those INIT phases
	/// overwrites the reference.
	/// </summary>
	private MessageTextControl _msg = null;	
	/// <summary>
	/// Enemy catapult spawned in ENEMY_CATAPULT. Crossbow bolts aim at it, the explosion is placed
	/// at it, and ENEMY_CATAPULT_DESTROYED destroys it once that explosion stops playing.
	/// </summary>
	private GameObject _enemyCatapult = null;
	/// <summary>
	/// The first enemy shot, kept so SHOTS_FIRED_1's PROGRESS phase can keep moving the camera to
	/// it. The second shot is not stored.
	/// </summary>
	private GameObject _enemyProjectile = null;
	private ParticleControl _enemyCatapultDestroyParticle = null;
	/// <summary>
	/// Target of skip mode. SkipTutorialProgress keeps simulating input until the machine reports
	/// this state, then clears _bSkipTutorial.
	/// </summary>
	private ETutorialState _tutorialStateToReach = ETutorialState.TUTORIAL_END;
	/// <summary>
	/// Bolts fired at the enemy catapult. CROSSBOW_ROOM_ATTACKS raises it on each INIT, and
	/// OnTutorialProjectileHit moves on to the catapult's destruction when it equals 3.
	/// </summary>
	private int _crossbowShots = 0;
	/// <summary>
	/// When true, OnSceneLoad deactivates the tutorial instead of starting it. ResetTutorial sets
	/// it back to false.
	/// </summary>
	private bool _bDebugTutorialDisable = false;
	/// <summary>
	/// Server-reported flag from the TutorialCheck request in TUTORIAL_INIT. When true,
	/// DIALOG_BOX_16 skips the map and battle steps and jumps to DIALOG_BOX_19.
	/// </summary>
	private bool _bIsTutorialFightComplete = false;
	
	/// <summary>
	/// Set by SkipTutorialToPhase and cleared by SkipTutorialProgress when the target state is
	/// reached. While set, every processed phase ends with a call to SkipTutorialProgress.
	/// </summary>
	private bool _bSkipTutorial;
	
	/// <summary>
	/// Fast-projectile counts compared with PROJECTILES_TO_PRODUCE during the ammo steps.
	/// DIALOG_BOX_14's DEINIT seeds both from the castle's ammo (produced = in storage, in
	/// production = storage plus queue), and OnPlayerAmmoChange updates them from production
	/// events.
	/// </summary>
	private int _projectilesInProduction = 0;
	private int _projectilesProduced = 0;
	
	/// <summary>
	/// Fast projectiles the player must have queued or produced. It decides the branch in
	/// DIALOG_BOX_14, in OnTutorialArmoryOpened, in OnPlayerAmmoChange and in the resume mapping
	/// for the ammo steps.
	/// </summary>
	private const int PROJECTILES_TO_PRODUCE = 20;
	
	/// <summary>
	/// World positions where the enemy catapult and the two enemy shots are placed, after they are
	/// parented under the parent of the player's castle.
	/// </summary>
	Vector3 ENEMY_CATAPULT_POSITION = new Vector3(40f, 5.8f, 0f);
	Vector3 ENEMY_SHOT_ORIGIN_POINT_1 = new Vector3(20f, 20f, 0f);
	Vector3 ENEMY_SHOT_ORIGIN_POINT_2 = new Vector3(20f, 26f, 0f);
	
	/// <summary>
	/// Only sets the flags. The replay runs inside OnProcessStateAndPhase, so nothing happens until
	/// the state machine next reports a phase. Update calls this with TUTORIAL_END when F10 is
	/// pressed.
	/// </summary>
	public void SkipTutorialToPhase(ETutorialState stateToReach)
	{
		_tutorialStateToReach = stateToReach;
		_bSkipTutorial = true;
	}
	
	/// <summary>
	/// Replays the player's input for the current step while skip mode is on. Dialog steps get a
	/// mask click and button steps get a click on their real control. Steps with no case here get
	/// no input, so the replay waits there until their own event moves them on.
	/// </summary>
	private void SkipTutorialProgress( StateMachine.StatePhaseDesc statePhaseDesc )
	{
		ETutorialState state = (ETutorialState) statePhaseDesc.state ;
		
		// Reaching the target ends skip mode before anything is clicked, so the target state
		// itself runs normally.
		if ( _tutorialStateToReach == state )
		{
			_bSkipTutorial = false;
			return;
		}
		
		
		// Clicks are sent only in PROGRESS, so each state has finished its INIT setup, such as
		// exposing and subscribing its button, before it is pressed.
		if ( statePhaseDesc.phase != StateMachine.StateMachinePhase.PROGRESS )
			return;
		
		
		GameObject button = null;
		switch( state )
		{
		case ETutorialState.TUTORIAL_INIT:
			break;
		case ETutorialState.FIRST_TIME_PREPARE_FOR_TUTORIAL:
			break;
		case ETutorialState.LOGIN_WINDOW:
			break;
		// Passing maskButton makes OnTutorialButtonClick follow the same branch as a real tap on
		// the mask. That includes the name checks in DIALOG_BOX_7 and DIALOG_BOX_15.
		case ETutorialState.DIALOG_BOX_1:
		case ETutorialState.DIALOG_BOX_2:
		case ETutorialState.DIALOG_BOX_3:
		case ETutorialState.DIALOG_BOX_4:
		case ETutorialState.DIALOG_BOX_5:
		case ETutorialState.DIALOG_BOX_6:
		case ETutorialState.DIALOG_BOX_7:
		case ETutorialState.DIALOG_BOX_8:
		case ETutorialState.DIALOG_BOX_9:
		case ETutorialState.DIALOG_BOX_10:			
		case ETutorialState.DIALOG_BOX_11:
		case ETutorialState.DIALOG_BOX_12:
		case ETutorialState.DIALOG_BOX_13:
		case ETutorialState.DIALOG_BOX_14:
		case ETutorialState.DIALOG_BOX_15:			
		case ETutorialState.DIALOG_BOX_16:
		case ETutorialState.DIALOG_BOX_17:
		case ETutorialState.DIALOG_BOX_18:
		case ETutorialState.DIALOG_BOX_19:
		case ETutorialState.DIALOG_BOX_20:
			OnTutorialButtonClick(maskButton);
			break;
		// GetTutorialControl returns null with a warning if no control carries the tag, and the
		// result is used without a check here. The control must therefore be loaded when skipping
		// reaches this state.
		case ETutorialState.OPEN_SHOP_1:
			button = GetTutorialControl(ETutorialControlType.TUT_SHOP_BUTTON);
			// Invokes the control's own GUIWidgetInput click, so the game reacts as if the player
			// had tapped the button rather than the tutorial calling OnTutorialButtonClick
			// directly.
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;					
		case ETutorialState.SELECT_SHOP_ROOM_1:
			button = GetTutorialControl(ETutorialControlType.TUT_SHOP_CROSSBOW_ROOM_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.PLACE_ROOM_1:
			button = GetTutorialControl(ETutorialControlType.TUT_ACCEPT_ROOM_PLACEMENT_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		// In a construction wait the skip presses the boost button, which leads on to
		// CONFIRM_CANTOR_PAYMENT_1 and its confirm press below.
		case ETutorialState.WAIT_FOR_ROOM_FINISH_1:
			button = GetTutorialControl(ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_1:
			button = GetTutorialControl(ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		// Choosing a castle room is a room event rather than a button press, so the skip does
		// nothing here and waits for OnCastleRoomEvent.
		case ETutorialState.SELECT_AMMO_FORGE_1:
			break;
		case ETutorialState.SELECT_AMMO_OPTION_1:
			button = GetTutorialControl(ETutorialControlType.TUT_ARMORY_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.SELECT_AMMO_PRODUCTION_1:
			button = GetTutorialControl(ETutorialControlType.TUT_FAST_PROJECTILE_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.WAIT_FOR_AMMO_FINISH_1:
			button = GetTutorialControl(ETutorialControlType.TUT_BOOST_AMMO_PRODUCTION_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_3:
			button = GetTutorialControl(ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.SELECT_MAP_BUTTON_1:
			button = GetTutorialControl(ETutorialControlType.TUT_MAP_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.SELECT_MAP_ENEMY_1:
			break;
		case ETutorialState.SELECT_ATTACK_BUTTON_1:
			button = GetTutorialControl(ETutorialControlType.TUT_MAP_ATTACK_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		// In SELECT_AMMO_1 the skip presses the battle start button. The battle callbacks then
		// drive PULL_CATAPULT and the states after it.
		case ETutorialState.SELECT_AMMO_1:
			button = GetTutorialControl(ETutorialControlType.TUT_BATTLE_START_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.PULL_CATAPULT:
			break;
		case ETutorialState.DESTROY_ARCHER:
			break;
		case ETutorialState.SELECT_QUICK_SHOT_BUTTON:
			break;
		case ETutorialState.SELECT_MY_CASTLE_BUTTON:
			button = GetTutorialControl(ETutorialControlType.TUT_MAP_MY_CASTLE_BUTTON);
			button.GetComponent<GUIWidgetInput>().OnClick();
			break;
		case ETutorialState.TUTORIAL_END:
			break;
		}
	}
	
	protected override void Awake ()
	{
		base.Awake ();
	}

	/// <summary>
	/// ResetTutorial runs before the subscriptions so the overlay starts hidden and stale handlers
	/// are removed. The machine itself starts later, from OnSceneLoad, once the main scene and
	/// castle are ready.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();
		
		ResetTutorial();
		
		// Added here and removed in OnDestroy. Scene loads are what start, resume and advance the
		// tutorial across scene changes.
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;		
		// Dialog steps advance through this mask-click hook. Exposed controls reach the same
		// handler through their BaseButton.OnClickAction.
		maskButton.GetComponent<GUIWidgetInput>().onClick += OnTutorialButtonClick;
	}
	
	/// <summary>
	/// Removal is skipped when Singleton.IsValid is false or maskButton is null, so teardown does
	/// not dereference missing objects.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy ();
		
		if( Singleton.IsValid )
		{
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
		}
		
		if( maskButton != null )
		{
			maskButton.GetComponent<GUIWidgetInput>().onClick -= OnTutorialButtonClick;
		}
	}
	
	/// <summary>
	/// BEGIN drops handlers tied to the old scene's castle. END starts or resumes the tutorial once
	/// the main scene and castle are ready, and then moves scene-wait states on to the step that
	/// belongs in the newly loaded scene.
	/// </summary>
	void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{	
		// At BEGIN the castle room and ammo handlers are removed, because the castle they watch
		// belongs to the scene being left. END adds them again when the new scene is the main
		// scene and a machine is running.
		if(phase == ScenesManager.LevelStatePhase.BEGIN)
		{
			Singleton.CastleManager.OnCastleRoomEvent -= OnCastleRoomEvent;	
			Singleton.SiEventManager.UnregisterEventHandler<ProjectileManager.ProjectileProductionEvent>(OnPlayerAmmoChange);
			
			// Loading the application-start scene resets all tutorial state. This also happens
			// after the player chooses to load a saved game in OnGoogleSnapshotLoaded.
			if( sceneType == ScenesManager.ESceneType.SCENE_APPLICATION_START )
			{
				ResetTutorial();
			}
		}
		else if(phase == ScenesManager.LevelStatePhase.END)
		{
			if( Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN)
			{
				// A new machine is created only when none exists and the castle reports it is
				// fully initialized. Loading a main scene while one is already running only
				// re-adds the handlers.
				if( _stateMachine == null && Singleton.CastleManager.myCastle != null && Singleton.CastleManager.IsFullyInitialized() )
				{
					// The saved currentTutorialState decides whether to start. A profile that
					// reached TUTORIAL_END, or the debug flag, leaves the tutorial object
					// deactivated instead.
					if( _bDebugTutorialDisable == false && 
					    Singleton.DataManager.ProfileManager.JSONData.currentTutorialState != (int)ETutorialState.TUTORIAL_END )
					{
						StartTutorialStateMachine();
					}
					else
					{
						Activate( false );
					}
				}				
					
				// The handlers are added only while a machine exists, because OnCastleRoomEvent
				// and OnPlayerAmmoChange read the current state from _stateMachine without a null
				// check.
				if(_stateMachine != null)
				{
					Singleton.CastleManager.OnCastleRoomEvent += OnCastleRoomEvent;	
					Singleton.SiEventManager.RegisterEventHandler<ProjectileManager.ProjectileProductionEvent>(OnPlayerAmmoChange);
				}
			}
			
			// Runs for every scene type. Each WAIT_FOR_SCENE_CHANGE state moves to the first step
			// of the scene that just loaded, for example WAIT_FOR_SCENE_CHANGE_2 becomes
			// SELECT_AMMO_1 after the battle scene finishes loading.
			if( _stateMachine != null )
			{
				ETutorialState state = (ETutorialState) _stateMachine.GetCurrentState();
				switch(state)
				{
				// If a scene finishes loading while the player is on the map's enemy or attack
				// step, the tutorial falls back to pressing the map button again. The earlier
				// steps do not carry over a reload.
				case ETutorialState.SELECT_MAP_ENEMY_1:
				case ETutorialState.SELECT_ATTACK_BUTTON_1:
					SetState( ETutorialState.SELECT_MAP_BUTTON_1 );
					break;
				// Set when the map button was pressed in the main scene. Reaching here means the
				// map scene has loaded.
				case ETutorialState.WAIT_FOR_SCENE_CHANGE_1:
					SetState( ETutorialState.SELECT_MAP_ENEMY_1 );
					break;
				case ETutorialState.WAIT_FOR_SCENE_CHANGE_2:
					SetState( ETutorialState.SELECT_AMMO_1 );
					break;
				case ETutorialState.WAIT_FOR_SCENE_CHANGE_3:
					SetState( ETutorialState.DIALOG_BOX_17 );
					break;
				// SELECT_MY_CASTLE_BUTTON is included, so a main-scene load reached without the
				// tutorial's own click still continues at DIALOG_BOX_19.
				case ETutorialState.SELECT_MY_CASTLE_BUTTON:
				case ETutorialState.WAIT_FOR_SCENE_CHANGE_4:
					SetState( ETutorialState.DIALOG_BOX_19 );
					break;
				default:
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the manager to a not-started state. It removes the handlers this class added, drops
	/// the machine, clears the battle objects and ammo counters, and hides the overlay. Singleton
	/// access is guarded because this also runs from Start.
	/// </summary>
	private void ResetTutorial()
	{
		if( Singleton.IsValid )
		{
			Singleton.CastleManager.OnCastleRoomEvent -= OnCastleRoomEvent;	
			Singleton.SiEventManager.UnregisterEventHandler<ProjectileManager.ProjectileProductionEvent>(OnPlayerAmmoChange);			
			
			if( Singleton.CameraManager != null &&
			   Singleton.CameraManager.GameCamera != null )
			{
				Singleton.CameraManager.GameCamera.OnCameraMoveEnd -= OnGameCameraMoveEnd;
			}
		}
		
		// The machine's callback is removed before the reference is dropped, so the old machine
		// cannot call back into this object if something else still ticks it.
		if( _stateMachine != null )
		{
			_stateMachine.OnProcessStateAndPhase -= OnProcessStateAndPhase;
		}
		_stateMachine = null;
		_enemyCatapult = null;
		_enemyProjectile = null;
		_enemyCatapultDestroyParticle = null;
		_crossbowShots = 0;
		_bDebugTutorialDisable = false;
		_projectilesInProduction = 0;
		_projectilesProduced = 0;
		
		// The dialogs, arrow and mask are hidden explicitly. The hand is not touched here, while
		// ActivateTutorialComponents hides all five elements.
		dialogBox.GetComponent<BaseControl>().Activate(false);
		enemyDialogBox.GetComponent<BaseControl>().Activate(false);
		arrowIco.GetComponent<BaseControl>().Activate(false);
		ShowMask(false);
		
		// Places the anchor at the bottom edge of the scene and keeps its z. For a scene 20 units
		// tall the anchor's local y becomes -10.
		Vector2 sceneSize = Usefull.Sprite.GetSceneSize();
		if( bottomAnchor != null )
		{
			bottomAnchor.transform.localPosition = new Vector3(0f, -sceneSize.y / 2f, 
			                                                   bottomAnchor.transform.localPosition.z);
		}
	}

	/// <summary>
	/// The tutorial advances only from here. The machine is ticked once per frame, which runs the
	/// PROGRESS polling in OnProcessStateAndPhase and any phase changes requested by SetState.
	/// </summary>
	protected override void Update ()
	{
		base.Update ();
		
		// Nothing is ticked while the application is resetting, so steps cannot react to a scene
		// that is being torn down.
		if( Singleton.ScenesManager.IsApplicationResetting )
			return;
		
		if( _stateMachine != null )
		{
			_stateMachine.Update();
		}
		
		// Debug shortcut: F10 turns on skip mode with TUTORIAL_END as the target, so the replay
		// clicks through every step it can.
		if( Input.GetKeyDown(KeyCode.F10) )
		{
			SkipTutorialToPhase(ETutorialState.TUTORIAL_END);
		}
	}
	
	/// <summary>
	/// Builds the machine with one slot per ETutorialState and PROGRESS as its phase argument,
	/// subscribes the phase callback, and enters TUTORIAL_INIT. Call it only while _stateMachine is
	/// null; otherwise the previous machine stays subscribed.
	/// </summary>
	public void StartTutorialStateMachine()
	{
		DebugUtils.Log("TUTORIAL START STATE MACHINE");
		_stateMachine = new StateMachine( (int)ETutorialState.__TUTORIAL_STATE_COUNT,
		                                  StateMachine.StateMachinePhase.PROGRESS );
		
		// Runs the machine on game time, as chosen through TimeMachine.TimeMode.TIME_GAME.
		_stateMachine.SetTimeMode(TimeMachine.TimeMode.TIME_GAME);
		_stateMachine.OnProcessStateAndPhase += OnProcessStateAndPhase;
		
		// TUTORIAL_INIT is the one state SetState does not save, so starting the machine keeps the
		// saved progress that TUTORIAL_INIT reads next.
		SetState(ETutorialState.TUTORIAL_INIT );
	}
	
	/// <summary>
	/// A shown mask takes its active flag from bEnableCollider. ShowMask(true, false) therefore
	/// ends with the same Activate(false) call as hiding it.
	/// </summary>
	void ShowMask( bool bShow, bool bEnableCollider = true)
	{
		if( bShow )
		{
			maskButton.GetComponent<BaseButton>().Activate( bEnableCollider );
		}
		else
		{
			maskButton.GetComponent<BaseButton>().Activate(false);
		}
	}
	
	/// <summary>
	/// With no arguments every element is turned off: arrow, tutor dialog, enemy dialog, hand and
	/// mask. OnProcessStateAndPhase calls it that way on each DEINIT and whenever a state's
	/// conditions fail.
	/// </summary>
	void ActivateTutorialComponents( bool tutorialArrow = false,
										bool tutorialDialog1 = false,
										bool tutorialDialog2 = false,
									 	bool hand = false,
										bool tutorialMask = false,
										bool tutorialCollider = false)
	{
		arrowIco.GetComponent<BaseControl>().Activate(tutorialArrow);
		dialogBox.GetComponent<BaseControl>().Activate(tutorialDialog1);
		enemyDialogBox.GetComponent<BaseControl>().Activate(tutorialDialog2);
		handControl.GetComponent<TutorialHandControl>().Activate(hand, null);
		ShowMask(tutorialMask, tutorialCollider);
	}
	
	
	/// <summary>
	/// Finds a control by its tutorial tag. Resources.FindObjectsOfTypeAll also returns inactive
	/// objects, so controls on hidden popups can be found. The first match wins. When nothing
	/// matches it logs a warning and returns null, and the callers dereference the result directly.
	/// </summary>
	GameObject GetTutorialControl( ETutorialControlType controlType )
	{
		TutorialControl[] controlsOnScene = (TutorialControl[])Resources.FindObjectsOfTypeAll( typeof(TutorialControl) );
		
		foreach( TutorialControl control in controlsOnScene )
		{
			if( control.tutorialControlType == controlType )
			{
				return control.gameObject;
			}
		}
		
		Debug.LogWarning( "Can't find tutorial control: " + controlType );
		
		return null;
	}
	
	/// <summary>
	/// Lifts a control above the mask, points the arrow at it and routes its clicks to
	/// OnTutorialButtonClick. With bExpose false it undoes each of these.
	/// isButtonFromGameCameraSpace, showArrowLabel and arrowOrientation are passed through to the
	/// arrow.
	/// </summary>
	void ExposeButtonForPress( bool bExpose, ETutorialControlType controlType, 
	                           bool isButtonFromGameCameraSpace = false, bool showArrowLabel = false,
	                           TutorialArrowControl.TutorialArrowOrientationEnum arrowOrientation
	                           = TutorialArrowControl.TutorialArrowOrientationEnum.SOUTH )
	{
		GameObject controlToExpose = GetTutorialControl( controlType );
		
		if( bExpose )
		{
			// Returning early for a control that is already active lets PROGRESS phases call this
			// every frame, as SELECT_SHOP_ROOM_1 and SELECT_ATTACK_BUTTON_1 do, without showing it
			// again or adding more handlers.
			if( controlToExpose.GetComponent<TutorialControl>().ActiveTutorialControl )
				return;
			
			controlToExpose.GetComponent<BaseControl>().Show(0.2f);
			controlToExpose.GetComponent<TutorialControl>().PrepareForTutorialState();
			
			// The control is raised to firstPlanNode's render priority so it draws over the mask.
			// The unexpose branch calls RestoreDefaultRenderPriorityOffset to undo this.
			controlToExpose.GetComponent<TutorialControl>().SetGlobalRenderPriorityOffsetToObject(firstPlanNode);
			controlToExpose.GetComponent<TutorialControl>().ActiveTutorialControl = true;
			arrowIco.GetComponent<BaseControl>().Activate(true);
			// The arrow uses the offset stored on the control's own TutorialControl, so each
			// button can set how far from it the arrow sits.
			arrowIco.GetComponent<TutorialArrowControl>().FollowObjectOnScene(controlToExpose,
				controlToExpose.GetComponent<TutorialControl>().arrowOffset, isButtonFromGameCameraSpace,
				showArrowLabel, arrowOrientation );
			
			// Removing before adding keeps at most one subscription, so a single press cannot
			// advance the tutorial twice.
			controlToExpose.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
			controlToExpose.GetComponent<BaseButton>().OnClickAction += OnTutorialButtonClick;
		}
		else
		{
			// Undoes the expose branch. Clearing ActiveTutorialControl lets a later expose of the
			// same control, such as the shop button in OPEN_SHOP_2, run its full setup again.
			controlToExpose.GetComponent<TutorialControl>().ActiveTutorialControl = false;
			controlToExpose.GetComponent<TutorialControl>().RestoreDefaultState();
			controlToExpose.GetComponent<TutorialControl>().RestoreDefaultRenderPriorityOffset();
			arrowIco.GetComponent<TutorialArrowControl>().FollowObjectOnScene(null, 0f, false, false );
			arrowIco.GetComponent<BaseControl>().Activate(false);
			controlToExpose.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
		}
	}
	
	/// <summary>
	/// Points the arrow at a castle room found by room type through
	/// CastleManager.TutorialGetRoomToSelect. No click handler is added, because room choices
	/// arrive as OnCastleRoomEvent calls.
	/// </summary>
	void ExposeCastleRoomForPress( bool bExpose, DataManager.CastleDataManager.CastleData.RoomType roomType,
	                               TutorialArrowControl.TutorialArrowOrientationEnum arrowOrientation
	                               = TutorialArrowControl.TutorialArrowOrientationEnum.SOUTH )
	{
		GameObject controlToExpose = Singleton.CastleManager.TutorialGetRoomToSelect( roomType );
		
		if( bExpose )
		{
			arrowIco.GetComponent<BaseControl>().Activate(true);
			// The fixed 250 offset and the true flag place the arrow relative to a room in
			// game-camera space, not relative to a GUI control.
			arrowIco.GetComponent<TutorialArrowControl>().FollowObjectOnScene(controlToExpose, 250f, true, false, arrowOrientation);
		}
		else
		{
			arrowIco.GetComponent<TutorialArrowControl>().FollowObjectOnScene(null, 0f, false, false );
			arrowIco.GetComponent<BaseControl>().Activate(false);
		}
	}
	
	/// <summary>
	/// The machine's phase callback. For the current state it runs INIT setup, PROGRESS polling or
	/// DEINIT cleanup. DEINIT first hides every overlay element, so each state shows only what its
	/// own INIT turns on. When skip mode is on, the skip replay runs after the state's own code.
	/// </summary>
	private void OnProcessStateAndPhase( StateMachine.StatePhaseDesc statePhaseDesc )
	{
		ETutorialState state = (ETutorialState) statePhaseDesc.state ;
		// If the state's scene is not loaded, or a message popup is showing or opening, the
		// overlay is hidden and this phase is not handled. The skip replay is not reached either.
		// The yes/no question raised in OnGoogleSnapshotLoaded is such a popup.
		if (!CheckAllTutorialStateConditions(state) || Singleton.GuiManager.Popups.MessagePopup.IsShowOrShowInProgress())
		{
			ActivateTutorialComponents();
			return;
		}
		
		if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
		{
			ActivateTutorialComponents();
		}
		
		switch(state)
		{
		
		/// STATE: init tutorial process
		case ETutorialState.TUTORIAL_INIT:
		{
			// TUTORIAL_INIT acts only on its INIT phase. It turns the tutorial object and the main
			// scene's tutorial layout on, then chooses the first real step.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
		    {
				gameObject.GetComponent<BaseControl>().Activate(true);
				MainSceneLayout mainScene = FindObjectOfType(typeof(MainSceneLayout)) as MainSceneLayout;
				mainScene.SetTutorialInProgressFlag(true);
				mainScene.ActivateTutorialLayout(true);
				ActivateTutorialComponents();
												
				// A profile with saved progress or a username is treated as returning. The server
				// is asked whether the tutorial fight is done, and the step is chosen when that
				// reply arrives. Until then the machine stays in TUTORIAL_INIT.
				if( Singleton.DataManager.ProfileManager.JSONData.currentTutorialState != (int)ETutorialState.TUTORIAL_INIT ||
					Singleton.DataManager.ProfileManager.JSONData.username != string.Empty )
				{
					// The reply stores the fight flag for DIALOG_BOX_16 and resumes at the
					// checkpoint mapped from the saved state. The saved value is read when the
					// reply arrives, not when the request is sent.
					ServerRequestComplete onComplete = delegate( ServerRequest tutorialFightCompleteReq )
					{
						TutorialCheck tutorialCheck = tutorialFightCompleteReq.GetData<TutorialCheck>();
						
						DebugUtils.Log("Tutorial Check: " + tutorialCheck.tutorialFinished );						
						_bIsTutorialFightComplete = tutorialCheck.tutorialFinished;
						
						SetState( ResolveKeyTutorialStateToStartFrom((ETutorialState)Singleton.DataManager.ProfileManager.JSONData.currentTutorialState, 
						                                             tutorialCheck.tutorialFinished) );
					
					};
					Usefull.Request.GetTutorialCheck( onComplete, null );
				
				}
				else
				{
					// Only a fresh profile, with the state still at TUTORIAL_INIT and an empty
					// username, takes the first-time path.
					SetState( ETutorialState.FIRST_TIME_PREPARE_FOR_TUTORIAL );				
				}	
		    }
			break;
		}
		
		/// STATE: prepare for tutorial with start ingame resources and httprequest
		case ETutorialState.FIRST_TIME_PREPARE_FOR_TUTORIAL:
		{
			// First-time setup: it clears projectiles and fills gold and mana, then goes straight
			// to GOOGLE_ANDROID_ACCOUNT_CHECK within the same INIT phase.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.ProjectileManager.DestroyAllProjectiles();
				// Adding exactly the free space fills storage to capacity. For example, with 300
				// of 1000 stored, 700 is added. The refill is also posted to the server.
				Singleton.ResourceManager.AddResourceToStorage( ResourceManager.ResourceType.GOLD, 
				                                   				Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.GOLD ) );
				Singleton.ResourceManager.AddResourceToStorage( ResourceManager.ResourceType.MANA, 
					                                   			Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.MANA ) );
				Usefull.Request.PostRefillResources( null, null );
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_STARTED);
				SetState( ETutorialState.GOOGLE_ANDROID_ACCOUNT_CHECK );
			}			
			break;
		}
		
		/// STATE: google account login check
		case ETutorialState.GOOGLE_ANDROID_ACCOUNT_CHECK:
		{				
			// Starts the account login and waits. OnGoogleAccountLogin picks the next state and
			// unsubscribes itself. Removing before adding keeps at most one subscription if INIT
			// runs again.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				SnapshotHelper.OnUserLoginEvent -= OnGoogleAccountLogin;
				SnapshotHelper.OnUserLoginEvent += OnGoogleAccountLogin;					
				SnapshotHelper.LogInUser();
			}
			break;
		}
		
		case ETutorialState.GOOGLE_ANDROID_SNAPSHOT_CHECK:
		{	
			// Loads saved credentials and waits for OnGoogleSnapshotLoaded, which either offers to
			// load the saved game or continues at DIALOG_BOX_1.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				SnapshotHelper.OnSnapshotLoadedEvent -= OnGoogleSnapshotLoaded;
				SnapshotHelper.OnSnapshotLoadedEvent += OnGoogleSnapshotLoaded;
				SnapshotHelper.LoadCredentials();
			}
			break;
		}
		
		/// STATE: tutor said first message 
		case ETutorialState.DIALOG_BOX_1:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		/// STATE: helper window with login text
		case ETutorialState.LOGIN_WINDOW:
		{				
			// Opens the username popup on INIT and polls in PROGRESS until it starts hiding.
			// Credentials are saved when the step is left.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.USERNAME_POPUP, 
				                             new UsernamePopup.UsernamePopupParams(0.2f), false );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				// The popup is checked for null first, so PROGRESS frames that run before it
				// exists simply wait.
				if( Singleton.GuiManager.Popups.UsernamePopup != null &&
				   	Singleton.GuiManager.Popups.UsernamePopup.IsHideOrHideInProgress())
				{
					SetState( ETutorialState.DIALOG_BOX_2 );
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				SnapshotHelper.SaveCredentials();
			}
			break;
		}
		
		/// STATE: tutor said second message 
		case ETutorialState.DIALOG_BOX_2:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 3 message 
		case ETutorialState.DIALOG_BOX_3:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 4 message 
		case ETutorialState.DIALOG_BOX_4:
		{	
			// Besides the enemy dialog, this step starts the sound connection looked up for the
			// "battleScene" level.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);

				SoundManager.PlayConnection(SoundManager.GetSoundConnectionForThisLevel("battleScene"), false);

				enemyDialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 5 message 
		case ETutorialState.DIALOG_BOX_5:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				enemyDialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 6 message 
		case ETutorialState.DIALOG_BOX_6:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: exposes shop button for tutorial
		case ETutorialState.OPEN_SHOP_1:
		{
			// Each step that exposes a button on INIT unexposes it on DEINIT. That restores the
			// button's look and removes the tutorial's click handler even if the state is left
			// another way.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_ROOM_START);
				ExposeButtonForPress( true, ETutorialControlType.TUT_SHOP_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_SHOP_BUTTON );
			}
			break;
		}
		
		/// STATE: show shop popup and show shop button for crossbow room
		case ETutorialState.SELECT_SHOP_ROOM_1:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				// The mask goes up on INIT, but the crossbow room button is exposed from PROGRESS
				// once the shop popup exists. The popup is opened in OnTutorialButtonClick and may
				// not be ready on the first frame.
				if( Singleton.GuiManager.Popups.ShopPopup != null )
				{
					ExposeButtonForPress( true, ETutorialControlType.TUT_SHOP_CROSSBOW_ROOM_BUTTON );
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_SHOP_CROSSBOW_ROOM_BUTTON );
			}
			break;
		}
		
		/// STATE: expose accept placement button for crossbow room
		case ETutorialState.PLACE_ROOM_1:
		{
			// Scaling is turned on for the arrow while it points at the placement button. DEINIT
			// turns it off and resets the scale to one, so later steps start from the unscaled
			// arrow.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = true;
				ExposeButtonForPress( true, ETutorialControlType.TUT_ACCEPT_ROOM_PLACEMENT_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = false;
				arrowIco.transform.localScale = Vector3.one;
				ExposeButtonForPress( false, ETutorialControlType.TUT_ACCEPT_ROOM_PLACEMENT_BUTTON );
			}
			break;
		}
		
		/// STATE: expose crossbow room
		case ETutorialState.SELECT_CROSSBOW_ROOM:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				// Selecting a room is reported by OnCastleRoomEvent, which moves on to
				// WAIT_FOR_ROOM_FINISH_1 when an archer room is selected.
				arrowIco.transform.localScale = Vector3.one;
				arrowIco.GetComponent<UIScaler>().Enabled = true;
				ExposeCastleRoomForPress( true, DataManager.CastleDataManager.CastleData.RoomType.ARCHER );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = false;
				ExposeCastleRoomForPress( false, DataManager.CastleDataManager.CastleData.RoomType.ARCHER );
			}
			break;
		}
		
		/// STATE: expose crossbow room boost construction button
		case ETutorialState.WAIT_FOR_ROOM_FINISH_1:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON );
			}
			break;
		}
		
		/// STATE: expose confirm cantor payment button
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_1:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				// The arrow points WEST for the confirm button. The same orientation is used in
				// every cantor confirmation step.
				ExposeButtonForPress( true, ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON, false, false, TutorialArrowControl.TutorialArrowOrientationEnum.WEST );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				// A cantor popup that hides while this state is current means the player closed it
				// without the construction finishing, so the step goes back to the boost button. A
				// finished construction is handled in OnCastleRoomEvent.
				if( Singleton.IsValid )
				{
					if( Singleton.GuiManager.Popups.CantorPopup.IsHideOrHideInProgress() )
					{
						SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_1 );
					}
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON );
			}
			break;
		}
		/// STATE: tutor said 21 message 
		case ETutorialState.DIALOG_BOX_21:
		{	
			// The room selected during construction is deselected before the dialog, so the
			// selection does not stay on screen behind the mask.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				Singleton.CastleManager.TutorialDeselectRoom();
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: exposes shop button for tutorial
		case ETutorialState.OPEN_SHOP_2:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_ROOM_2_START);
				ExposeButtonForPress( true, ETutorialControlType.TUT_SHOP_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_SHOP_BUTTON );
			}
			break;
		}
		
		/// STATE: show shop popup and show shop button for fortification room
		case ETutorialState.SELECT_SHOP_ROOM_2:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				if( Singleton.GuiManager.Popups.ShopPopup != null )
				{
					ExposeButtonForPress( true, ETutorialControlType.TUT_SHOP_FORTIFICATION_ROOM_BUTTON );
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_SHOP_FORTIFICATION_ROOM_BUTTON );
			}
			break;
		}
		
		/// STATE: expose accept placement button for fortification room
		case ETutorialState.PLACE_ROOM_2:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = true;
				ExposeButtonForPress( true, ETutorialControlType.TUT_ACCEPT_ROOM_PLACEMENT_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = false;
				arrowIco.transform.localScale = Vector3.one;
				ExposeButtonForPress( false, ETutorialControlType.TUT_ACCEPT_ROOM_PLACEMENT_BUTTON );
			}
			break;
		}
		
		/// STATE: expose fortification room
		case ETutorialState.SELECT_FORTIFICATION_ROOF:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				arrowIco.transform.localScale = Vector3.one;
				arrowIco.GetComponent<UIScaler>().Enabled = true;
				ExposeCastleRoomForPress( true, DataManager.CastleDataManager.CastleData.RoomType.ARCHER );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = false;
				ExposeCastleRoomForPress( false, DataManager.CastleDataManager.CastleData.RoomType.ARCHER );
			}
			break;
		}
		
		/// STATE: expose fortification room boost construction button
		case ETutorialState.WAIT_FOR_ROOM_FINISH_2:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON );
			}
			break;
		}
		
		/// STATE: expose confirm cantor payment button
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_2:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON, false, false, TutorialArrowControl.TutorialArrowOrientationEnum.WEST );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				if( Singleton.IsValid )
				{
					if( Singleton.GuiManager.Popups.CantorPopup.IsHideOrHideInProgress() )
					{
						SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_2 );
					}
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON );
			}
			break;
		}
		
		/// STATE: tutor said 7 message 
		case ETutorialState.DIALOG_BOX_7:
		{	
			// DIALOG_BOX_7 introduces the scripted enemy attack. Its DEINIT blocks main-menu
			// camera input, and DIALOG_BOX_9's INIT unblocks it after the attack.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				Singleton.CastleManager.TutorialDeselectRoom();
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				Singleton.CameraManager.MainMenuCameraOperator.BlockCameraInput( true );
			}
			break;
		}
		
		/// STATE: enemy shoots 1
		case ETutorialState.SHOTS_FIRED_1:
		{
			// Spawns an enemy shot at ENEMY_SHOT_ORIGIN_POINT_1, aimed at the throne room with an
			// x offset of minus the room's width, and starts listening for tutorial projectile
			// hits. OnTutorialProjectileHit then drives SHOTS_FIRED_2, DIALOG_BOX_8 and the
			// crossbow volley.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Transform throneRoomTransform = Singleton.CastleManager.myCastle.Rooms[(int)DataManager.CastleDataManager.CastleData.RoomType.THRONE].transform;
			
				_enemyProjectile = Instantiate(TutoriaEnemyFastProjectilePrefab) as GameObject;
				_enemyProjectile.transform.parent = Singleton.CastleManager.myCastle.transform.parent;
				_enemyProjectile.transform.position = ENEMY_SHOT_ORIGIN_POINT_1;
				
				_enemyProjectile.GetComponent<TutorialProjectile>().Shoot(throneRoomTransform,
																	new Vector3(-throneRoomTransform.GetComponent<BaseRoom>().RoomWidth, 0, 0)
																	, Vector2.zero);
				
				Singleton.SiEventManager.RegisterEventHandler<TutorialProjectile.TutorialProjectileType>( OnTutorialProjectileHit );
				// Zooms to ortho size 8 over 0.5 on a linear curve. SHOTS_FIRED_2 later zooms back
				// out to 12.
				Singleton.CameraManager.GameCamera.ZoomTo( 8f, BaseCamera.ECameraCurve.CURVE_LINEAR, 0.5f);
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				// Moves the camera toward the projectile on every PROGRESS frame so the view
				// tracks the shot in flight.
				Singleton.CameraManager.GameCamera.MoveTo( _enemyProjectile, BaseCamera.ECameraCurve.CURVE_SLOWDOWN, 0.1f );
			}
			break;
		}
		
		/// STATE: enemy shoots 2
		case ETutorialState.SHOTS_FIRED_2:
		{
			// Second shot, from ENEMY_SHOT_ORIGIN_POINT_2 at the portal room. The hit handler
			// registered in SHOTS_FIRED_1 stays active and moves the tutorial on to DIALOG_BOX_8.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.CameraManager.GameCamera.ZoomTo( 12f, BaseCamera.ECameraCurve.CURVE_LINEAR, 2f);
				
				Transform portalRoomTransform = Singleton.CastleManager.myCastle.Rooms[(int)DataManager.CastleDataManager.CastleData.RoomType.PORTAL].transform;
			
				GameObject projectile = Instantiate(TutoriaEnemyFastProjectilePrefab) as GameObject;
				projectile.transform.parent = Singleton.CastleManager.myCastle.transform.parent;
				projectile.transform.position = ENEMY_SHOT_ORIGIN_POINT_2;
				projectile.GetComponent<TutorialProjectile>().Shoot(portalRoomTransform,
																	new Vector3(-portalRoomTransform.GetComponent<BaseRoom>().RoomWidth, 0, 0)
																	, Vector2.zero);
			}
			break;
		}
		
		/// STATE: tutor said 8 message 
		case ETutorialState.DIALOG_BOX_8:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: enemy small catapult created
		case ETutorialState.ENEMY_CATAPULT:
		{
			// Spawns the enemy catapult and pans to a point 10 units to its right over 1.5. When
			// the pan ends, OnGameCameraMoveEnd starts the crossbow volley.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				_enemyCatapult = Instantiate(EnemyCatapultPrefab) as GameObject;
				_enemyCatapult.transform.parent = Singleton.CastleManager.myCastle.transform.parent;
				_enemyCatapult.transform.position = ENEMY_CATAPULT_POSITION;
				
				Singleton.CameraManager.GameCamera.MoveTo( _enemyCatapult.transform.position + new Vector3( 10f, 0, 0 ),
				                                           BaseCamera.ECameraCurve.CURVE_SLOWDOWN, 1.5f );
				
				// The camera-move handler is removed in DEINIT. Otherwise later camera moves, such
				// as the pan in ENEMY_CATAPULT_DESTROYED, would restart CROSSBOW_ROOM_ATTACKS.
				Singleton.CameraManager.GameCamera.OnCameraMoveEnd += OnGameCameraMoveEnd;
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				Singleton.CameraManager.GameCamera.OnCameraMoveEnd -= OnGameCameraMoveEnd;
			}
			
			break;
		}
		
		/// STATE: crossbow room shoot at the catapult
		case ETutorialState.CROSSBOW_ROOM_ATTACKS:
		{
			// Each INIT fires one bolt from the archer room at the catapult and counts it.
			// OnTutorialProjectileHit re-enters this state with force set until the count reaches
			// 3.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				_crossbowShots ++;
				Transform catapultTransform = _enemyCatapult.transform;
				
				GameObject projectile = Instantiate(TutorialCrossbowBoltPrefab) as GameObject;
				projectile.transform.parent = ((MonoBehaviour)Singleton.CastleManager.myCastle).transform.parent;
				// The bolt starts at the position of the room CastleManager returns for the ARCHER
				// type, the same room the arrow points at in SELECT_CROSSBOW_ROOM.
				projectile.transform.position = Singleton.CastleManager.TutorialGetRoomToSelect( DataManager.CastleDataManager.CastleData.RoomType.ARCHER ).transform.position;
				
				projectile.GetComponent<TutorialProjectile>().Shoot(catapultTransform,
																	Vector3.zero, new Vector2(-2f, 2f));
			}
			break;
		}
		
		/// STATE: destroy enemy small catapult
		case ETutorialState.ENEMY_CATAPULT_DESTROYED:
		{
			// Hit events are no longer needed once the catapult is destroyed, so the handler from
			// SHOTS_FIRED_1 is removed here. The camera moves to the armory room for the ammo
			// steps that follow.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{				
				Singleton.SiEventManager.UnregisterEventHandler<TutorialProjectile.TutorialProjectileType>( OnTutorialProjectileHit );
				
				Singleton.CameraManager.GameCamera.MoveTo( Singleton.CastleManager.TutorialGetRoomToSelect( DataManager.CastleDataManager.CastleData.RoomType.ARMORY ) ,
				                                           BaseCamera.ECameraCurve.CURVE_ACCELERATE_SLOWDOWN, 3f );
				
				_enemyCatapultDestroyParticle = Singleton.ParticleManager.SpawnParticleControl( "ParticleExplosionThroneRoom",
				                                                                           		_enemyCatapult.transform.position,
				                                                                                50, 1f, true );				
				
				SoundManager.PlaySFX("fxGameDestroyRoomStone3");
				SoundManager.PlaySFX("fxGameDestroyRoomStone2");
				SoundManager.PlaySFX("fxGameDestroyRoomWood2");
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				// Waits for the explosion to finish, or goes on at once when no particle was
				// spawned, then moves to DIALOG_BOX_9 and destroys the catapult.
				if( _enemyCatapultDestroyParticle == null ||
				    _enemyCatapultDestroyParticle.IsPlaying() == false )
				{
					SetState( ETutorialState.DIALOG_BOX_9 );
					DestroyObject( _enemyCatapult );
				}
			}
			break;
		}
		
		/// STATE: tutor said 9 message 
		case ETutorialState.DIALOG_BOX_9:
		{	
			// This unblocks the camera input that DIALOG_BOX_7's DEINIT blocked.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.CameraManager.MainMenuCameraOperator.BlockCameraInput( false );
				ShowMask(true);
				Singleton.CastleManager.TutorialDeselectRoom();
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: enemy said 10 message 
		case ETutorialState.DIALOG_BOX_10:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				enemyDialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 11 message 
		case ETutorialState.DIALOG_BOX_11:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 12 message 
		case ETutorialState.DIALOG_BOX_12:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 13 message 
		case ETutorialState.DIALOG_BOX_13:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 14 message 
		case ETutorialState.DIALOG_BOX_14:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_AMMO_FORGE);
				// Seeds the counters on leaving this dialog. With 8 fast projectiles stored and 5
				// queued, _projectilesProduced becomes 8 and _projectilesInProduction 13, and
				// OnPlayerAmmoChange counts on from there toward 20.
				_projectilesProduced = Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInStorage();
				_projectilesInProduction = _projectilesProduced + Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInProduction();
			}
			break;
		}
		
		/// STATE: select ammo forge
		case ETutorialState.SELECT_AMMO_FORGE_1:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				// The mask is hidden so the player can tap the armory room itself.
				// OnCastleRoomEvent moves on when an ARMORY room is selected.
				ShowMask(false);
				arrowIco.transform.localScale = Vector3.one;
				arrowIco.GetComponent<UIScaler>().Enabled = true;
				ExposeCastleRoomForPress( true, DataManager.CastleDataManager.CastleData.RoomType.ARMORY );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = false;
				ExposeCastleRoomForPress( false, DataManager.CastleDataManager.CastleData.RoomType.ARMORY );
			}
			break;
		}
		
		/// STATE: expose ammo forge
		case ETutorialState.SELECT_AMMO_OPTION_1:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_ARMORY_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_ARMORY_BUTTON );
			}
			break;
		}
		
		/// STATE: expose fast projectile ammo button
		case ETutorialState.SELECT_AMMO_PRODUCTION_1:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				// Tags the armory popup's fast-projectile button as TUT_FAST_PROJECTILE_BUTTON so
				// GetTutorialControl can find and expose it. A label is shown on its arrow.
				Singleton.GuiManager.Popups.ArmoryPopup.TutorialModifyProjectileButton(ProjectileManager.ProjectileGenericType.FAST,
					ETutorialControlType.TUT_FAST_PROJECTILE_BUTTON);
				ExposeButtonForPress( true, ETutorialControlType.TUT_FAST_PROJECTILE_BUTTON, false, true );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				// Closing the armory popup during this step returns to the armory button, which
				// reopens the popup through OnTutorialButtonClick.
				if( Singleton.GuiManager.Popups.ArmoryPopup.IsHideOrHideInProgress() )
				{
					SetState( ETutorialState.SELECT_AMMO_OPTION_1 );
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_FAST_PROJECTILE_BUTTON );
			}
			break;
		}
		
		/// STATE: expose boost production button
		case ETutorialState.WAIT_FOR_AMMO_FINISH_1:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_BOOST_AMMO_PRODUCTION_BUTTON, false, false,
				                      TutorialArrowControl.TutorialArrowOrientationEnum.WEST );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				// Same fallback as production: if the armory popup closes before the ammo is
				// finished, the player is sent back to the armory button.
				if( Singleton.GuiManager.Popups.ArmoryPopup.IsHideOrHideInProgress() )
				{
					SetState( ETutorialState.SELECT_AMMO_OPTION_1 );
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_BOOST_AMMO_PRODUCTION_BUTTON );
			}
			break;
		}	
		
		/// STATE: expose confirm cantor payment button
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_3:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON, false, false, TutorialArrowControl.TutorialArrowOrientationEnum.WEST );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				// Closing the cantor popup without finishing production returns to the boost
				// button in WAIT_FOR_AMMO_FINISH_1.
				if( Singleton.GuiManager.Popups.CantorPopup.IsHideOrHideInProgress() )
				{
					SetState( ETutorialState.WAIT_FOR_AMMO_FINISH_1 );
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON );
			}
			break;
		}

		/// STATE: tutor said 15 message 
		case ETutorialState.DIALOG_BOX_15:
		{	
			// Reached when 20 fast projectiles exist. Any armory popup still open or opening is
			// hidden and the room deselected, so the dialog shows over the castle.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_AMMO_DONE);
				if( Singleton.GuiManager.Popups.ArmoryPopup != null &&
				   Singleton.GuiManager.Popups.ArmoryPopup.IsShowOrShowInProgress() )
				{
					Singleton.GuiManager.Popups.ArmoryPopup.Hide( 0.2f );
				}
				
				Singleton.CastleManager.TutorialDeselectRoom();
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 16 message 
		case ETutorialState.DIALOG_BOX_16:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: expose map button
		case ETutorialState.SELECT_MAP_BUTTON_1:
		{
			// The main scene's tutorial layout is turned on again here because this step can also
			// be reached after a scene load, through OnSceneLoad's fallback or the resume mapping.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{	
				MainSceneLayout mainScene = FindObjectOfType(typeof(MainSceneLayout)) as MainSceneLayout;
				mainScene.SetTutorialInProgressFlag(true);
				mainScene.ActivateTutorialLayout(true);
				arrowIco.GetComponent<UIScaler>().Enabled = false;
				ExposeButtonForPress( true, ETutorialControlType.TUT_MAP_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_MAP_BUTTON );
			}
			break;
		}
		
		/// STATE: expose map enemy button
		case ETutorialState.SELECT_MAP_ENEMY_1:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_MAP);
				MapSceneLayout mapScene = FindObjectOfType(typeof(MapSceneLayout)) as MapSceneLayout;
				mapScene.SetTutorialInProgressFlag(true);
				mapScene.ActivateTutorialLayout(true);
				arrowIco.GetComponent<UIScaler>().Enabled = true;
				// The enemy button lives on the map, so its arrow is placed from game-camera space
				// through the third argument.
				ExposeButtonForPress( true, ETutorialControlType.TUT_MAP_ENEMY_BUTTON, true );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = false;
				ExposeButtonForPress( false, ETutorialControlType.TUT_MAP_ENEMY_BUTTON );
			}
			break;
		}
		
		/// STATE: expose map attack button
		case ETutorialState.SELECT_ATTACK_BUTTON_1:
		{
			// Nothing happens on INIT. Each PROGRESS frame exposes the attack button once the map
			// slot context popup exists, and goes back to SELECT_MAP_ENEMY_1 if that popup hides
			// without the attack being pressed.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				if( Singleton.GuiManager.Popups.MapSlotContextPopup != null )
				{
					ExposeButtonForPress( true, ETutorialControlType.TUT_MAP_ATTACK_BUTTON );
									
					if( Singleton.GuiManager.Popups.MapSlotContextPopup.IsHideOrHideInProgress() )
					{
						SetState( ETutorialState.SELECT_MAP_ENEMY_1 );
					}
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_MAP_ATTACK_BUTTON );
			}
			break;
		}
		
		/// STATE: expose battle begin button
		case ETutorialState.SELECT_AMMO_1:
		{
			// Prepares the battle scene and hooks battle begin and end. OnTutorialBattleBegin
			// moves to PULL_CATAPULT and OnTutorialBattleEnd to WAIT_FOR_SCENE_CHANGE_3. Each
			// handler is removed before it is added to keep one subscription.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_GRAYSON_SHOW);
				BattleSceneLayout battleScene = FindObjectOfType(typeof(BattleSceneLayout)) as BattleSceneLayout;
				battleScene.ActivateTutorialLayout(true);

				Singleton.BattleManager.OnBattleEndConditionDetected -= OnTutorialBattleEnd;				
				Singleton.BattleManager.OnBattleEndConditionDetected += OnTutorialBattleEnd;
				Singleton.BattleManager.OnBattleBegin -= OnTutorialBattleBegin;
				Singleton.BattleManager.OnBattleBegin += OnTutorialBattleBegin;
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				// The fired-projectile hook is added when this step is left, once the battle has
				// begun. It only logs an event for each shot.
				Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnProjectileFired -= OnTutorialProjectileFired;
				Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnProjectileFired += OnTutorialProjectileFired;
			}
			break;
		}
		
		/// STATE: tutor expose hand as "drag here" icon
		case ETutorialState.PULL_CATAPULT:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				// The hand is attached to the catapult as a drag hint. The first drag start calls
				// OnCatapultStartDrag, which moves to DESTROY_ARCHER.
				handControl.GetComponent<TutorialHandControl>().Activate(true, Singleton.CatapultManager.Catapult);
				_msg = Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("TUTORIAL_MESSAGE_2"), Color.white, false);
				Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnCatapultDragStart += OnCatapultStartDrag;
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				handControl.GetComponent<TutorialHandControl>().Activate(false, null);
				if( _msg != null )
				{
					_msg.DeleteMessage();
				}
				Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnCatapultDragStart -= OnCatapultStartDrag;
			}
			break;
		}
		
		/// STATE: tutor exposes target for battle ( archer room )
		case ETutorialState.DESTROY_ARCHER:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				// Shows the hint, points the arrow EAST at the enemy archer room, and listens for
				// room battle events. OnBattleRoomDestroyed moves on when an ARCHER room is
				// destroyed.
				_msg = Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("TUTORIAL_MESSAGE_3"), Color.white, false);
				Singleton.SiEventManager.RegisterEventHandler<BaseRoomBattle.RoomBatlleEvent>(OnBattleRoomDestroyed);
				ExposeCastleRoomForPress( true, 
					                      DataManager.CastleDataManager.CastleData.RoomType.ARCHER,
					                      TutorialArrowControl.TutorialArrowOrientationEnum.EAST );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				if( _msg != null )
				{
					_msg.DeleteMessage();
				}
				Singleton.SiEventManager.UnregisterEventHandler<BaseRoomBattle.RoomBatlleEvent>(OnBattleRoomDestroyed);
				ExposeCastleRoomForPress( false, 
					                      DataManager.CastleDataManager.CastleData.RoomType.ARCHER,
					                      TutorialArrowControl.TutorialArrowOrientationEnum.SOUTH );	
			}
			break;
		}
		
		/// STATE: tutor expose quick shoot button
		case ETutorialState.SELECT_QUICK_SHOT_BUTTON:
		{
			// The quick shot button is exposed with a hint. Pressing it moves to
			// WAIT_FOR_SCENE_CHANGE_3, and OnSceneLoad continues from there at DIALOG_BOX_17.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				_msg = Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("TUTORIAL_MESSAGE_4"), Color.white, false);
				ExposeButtonForPress( true, ETutorialControlType.TUT_BATTLE_QUICK_SHOT_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				if( _msg != null )
				{
					_msg.DeleteMessage();
				}
				// On leaving, this step swaps hints and reveals the battle's end button. The new
				// hint is not stored in _msg, so no later DEINIT deletes it.
				Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("TUTORIAL_MESSAGE_5"), Color.white, true );
				ExposeButtonForPress( false, ETutorialControlType.TUT_BATTLE_QUICK_SHOT_BUTTON );
				
				BattleSceneLayout battleScene = FindObjectOfType(typeof(BattleSceneLayout)) as BattleSceneLayout;
				if( battleScene != null )
				{
					battleScene.TutorialShowEndBattleButton( true );
				}
			}
			break;
		}
		
		/// STATE: tutor said 17 message 
		case ETutorialState.DIALOG_BOX_17:
		{	
			// DIALOG_BOX_17 runs in the map scene after the battle, so it turns on the map
			// layout's tutorial mode before showing the dialog.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				MapSceneLayout mainScene = FindObjectOfType(typeof(MapSceneLayout)) as MapSceneLayout;
				mainScene.SetTutorialInProgressFlag(true);
				mainScene.ActivateTutorialLayout(true);
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 18 message 
		case ETutorialState.DIALOG_BOX_18:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: expose my castle button
		case ETutorialState.SELECT_MY_CASTLE_BUTTON:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_MAP_MY_CASTLE_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_MAP_MY_CASTLE_BUTTON );
			}
			break;
		}
		
		/// STATE: tutor said 19 message 
		case ETutorialState.DIALOG_BOX_19:
		{	
			// Back in the main scene after the battle; the main layout's tutorial mode is turned
			// on again.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				MainSceneLayout mainScene = FindObjectOfType(typeof(MainSceneLayout)) as MainSceneLayout;
				mainScene.SetTutorialInProgressFlag(true);
				mainScene.ActivateTutorialLayout(true);
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_CASTLE_AFTER_BATTLE);
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 20 message 
		case ETutorialState.DIALOG_BOX_20:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 22 message 
		case ETutorialState.DIALOG_BOX_22:
		{	
			// Fills gold and mana to capacity and posts the refill before the throne upgrade, so
			// the upgrade can be paid for.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				Singleton.ResourceManager.AddResourceToStorage( ResourceManager.ResourceType.GOLD, 
				                                   				Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.GOLD ) );
				Singleton.ResourceManager.AddResourceToStorage( ResourceManager.ResourceType.MANA, 
					                                   			Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.MANA ) );
				Usefull.Request.PostRefillResources( null, null );
				
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				// On leaving, stores a fixed last-defeated user id in temporary data and saves it
				// at once.
				Singleton.DataManager.TemporaryManager.Writer.SetLastDefeatedUserId("player1");
				Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
			}
			break;
		}

		/// STATE: select THRONE room
		case ETutorialState.SELECT_THRONE_ROOM_1:
		// Both throne selection steps share this setup. OnCastleRoomEvent gives them different
		// next steps: SELECT_UPGRADE_BUTTON_1 from the first, WAIT_FOR_ROOM_FINISH_3 from the
		// second.
		case ETutorialState.SELECT_THRONE_ROOM_2:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(false);
				arrowIco.transform.localScale = Vector3.one;
				arrowIco.GetComponent<UIScaler>().Enabled = true;
				ExposeCastleRoomForPress( true, DataManager.CastleDataManager.CastleData.RoomType.THRONE );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				arrowIco.GetComponent<UIScaler>().Enabled = false;
				ExposeCastleRoomForPress( false, DataManager.CastleDataManager.CastleData.RoomType.THRONE );
			}
			break;
		}
		
		/// STATE: select THRONE room upgrade button
		case ETutorialState.SELECT_UPGRADE_BUTTON_1:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_UPGRADE_ROOM_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_UPGRADE_ROOM_BUTTON );
			}
			break;
		}
		
		/// STATE: confirm THRONE room upgrade
		case ETutorialState.CONFIRM_UPGRADE_1:
		{
			// Like SELECT_ATTACK_BUTTON_1, this waits in PROGRESS for the upgrade popup, exposes
			// its confirm button, and returns to the upgrade button if the popup hides without
			// confirming.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				if( Singleton.IsValid && Singleton.GuiManager.Popups.UpgradePopup != null )
				{
					ExposeButtonForPress( true, ETutorialControlType.TUT_UPGRADE_CONFIRM_BUTTON );
									
					if( Singleton.GuiManager.Popups.UpgradePopup.IsHideOrHideInProgress() )
					{
						SetState( ETutorialState.SELECT_UPGRADE_BUTTON_1 );
					}
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_UPGRADE_CONFIRM_BUTTON );
			}
			break;
		}
		
		/// STATE:  expose THRONE room boost construction button
		case ETutorialState.WAIT_FOR_ROOM_FINISH_3:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON );
			}
			break;
		}
		
		/// STATE: expose confirm cantor payment button
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_4:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON, false, false, TutorialArrowControl.TutorialArrowOrientationEnum.WEST );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				if( Singleton.GuiManager.Popups.CantorPopup.IsHideOrHideInProgress() )
				{
					SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_3 );
				}
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON );
			}
			break;
		}
		
		/// STATE: tutor said 23 message 
		case ETutorialState.DIALOG_BOX_23:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: tutor said 24 message 
		case ETutorialState.DIALOG_BOX_24:
		{	
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
			}
			break;
		}
		
		/// STATE: expose achievements button
		case ETutorialState.SELECT_ACHIEVEMENTS_BUTTON:
		{		
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ExposeButtonForPress( true, ETutorialControlType.TUT_ACHIEVEMENTS_BUTTON, 
					false, false, TutorialArrowControl.TutorialArrowOrientationEnum.NORTH );
			}
			else if( statePhaseDesc.phase == StateMachine.StateMachinePhase.DEINIT )
			{
				ExposeButtonForPress( false, ETutorialControlType.TUT_ACHIEVEMENTS_BUTTON );
			}
			break;
		}
		// Polls every PROGRESS frame for the achievement popup to be fully hidden, then shows the
		// closing dialog.
		case ETutorialState.WAIT_FOR_ACHIEVEMENT_WINDOW_CLOSE:
		{
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.PROGRESS )
			{
				if( Singleton.GuiManager.Popups.AchievementPopup != null )
				{
					if( Singleton.GuiManager.Popups.AchievementPopup.IsHided() )
					{
						SetState( ETutorialState.DIALOG_BOX_25 );
					}
				}
			}
			break;
		}
		
		/// STATE: tutor said 25 message 
		case ETutorialState.DIALOG_BOX_25:
		{	
			// Final dialog. It posts a resource refill and grants 5 each of three projectile
			// types, both locally and on the server, through TutorialProjectileAdd.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(true);
				dialogBox.GetComponent<TutorialDialogBox>().ShowTutotrialDialog(state);
				Usefull.Request.PostRefillResources( null, null );
				
				TutorialProjectileAdd("rocketProj", 5);
				TutorialProjectileAdd("fireProj", 5);
				TutorialProjectileAdd("boomerangProj", 5);
			}
			break;
		}

		/// STATE: end tutorial process
		case ETutorialState.TUTORIAL_END:
		{
			// Ends the run. The mask is hidden, gold and mana are filled, the tutorial object is
			// deactivated and the main layout leaves tutorial mode. SetState has already saved
			// TUTORIAL_END, so OnSceneLoad will not start the tutorial again.
			if( statePhaseDesc.phase == StateMachine.StateMachinePhase.INIT )
			{
				ShowMask(false, false);
				// After this unsubscription the machine still exists and Update still ticks it,
				// but none of its phases reach this class.
				_stateMachine.OnProcessStateAndPhase -= OnProcessStateAndPhase;
				Singleton.BattleManager.OnBattleEndConditionDetected -= OnTutorialBattleEnd;
				
				Singleton.ResourceManager.AddResourceToStorage( ResourceManager.ResourceType.GOLD, 
				                                   				Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.GOLD ) );
				Singleton.ResourceManager.AddResourceToStorage( ResourceManager.ResourceType.MANA, 
					                                   			Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.MANA ) );
				gameObject.GetComponent<BaseControl>().Activate(false);
				MainSceneLayout mainScene = FindObjectOfType(typeof(MainSceneLayout)) as MainSceneLayout;
				mainScene.SetTutorialInProgressFlag(false);
				mainScene.ActivateTutorialLayout(false);
			}
			break;
		}
		}
		
		// Skip replay runs after the state's own code. That code has already exposed the buttons
		// that SkipTutorialProgress presses.
		if( _bSkipTutorial )
		{
			SkipTutorialProgress( statePhaseDesc );
		}
	}
	
	/// <summary>
	/// Counts fast-projectile production during the five ammo states and moves the tutorial on:
	/// queuing enough leads to the boost step, producing enough to DIALOG_BOX_15, and dropping
	/// below enough returns to choosing production. Events in other states and of other projectile
	/// types are ignored.
	/// </summary>
	void OnPlayerAmmoChange( ProjectileManager.ProjectileProductionEvent evt )
	{
		switch((ETutorialState) _stateMachine.GetCurrentState())
		{
		case ETutorialState.SELECT_AMMO_FORGE_1:
		case ETutorialState.SELECT_AMMO_OPTION_1:
		case ETutorialState.SELECT_AMMO_PRODUCTION_1:
		case ETutorialState.WAIT_FOR_AMMO_FINISH_1:
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_3:
				switch( evt.ProjectileProductionEventType )
			{	
			case ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_ADDED_TO_QUEUE:
				
				if( evt.ProducedProjectile.GetProjectileGenericType() == ProjectileManager.ProjectileGenericType.FAST )
				{
					// Example: from a seeded 13, queuing 4 gives 17 and nothing changes, then
					// queuing 3 more gives 20, which meets PROJECTILES_TO_PRODUCE and moves to
					// WAIT_FOR_AMMO_FINISH_1.
					_projectilesInProduction += evt.ProducedProjectile.Amount;
											
					if( _projectilesInProduction >= PROJECTILES_TO_PRODUCE  )
					{
						SetState( ETutorialState.WAIT_FOR_AMMO_FINISH_1 );
					}
				}
				break;
			
			case ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_PRODUCED:
				
				if( evt.ProducedProjectile.GetProjectileGenericType() == ProjectileManager.ProjectileGenericType.FAST )
				{
					// Seeded from stored ammo in DIALOG_BOX_14. With 8 stored, produced events
					// adding 12 reach 20 and move to DIALOG_BOX_15 whichever ammo step is current.
					_projectilesProduced += evt.ProducedProjectile.Amount;
				
					if( _projectilesProduced >= PROJECTILES_TO_PRODUCE )
					{
						SetState( ETutorialState.DIALOG_BOX_15 );
					}
				}
				break;
			case ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_REMOVED_FROM_QUEUE:
				if( evt.ProducedProjectile.GetProjectileGenericType() == ProjectileManager.ProjectileGenericType.FAST )
				{
					// Each removal event lowers the count by one, and any result below 20 sends
					// the player back to choosing fast-projectile production.
					_projectilesInProduction --;
					
					if( _projectilesInProduction < PROJECTILES_TO_PRODUCE  )
					{
						SetState( ETutorialState.SELECT_AMMO_PRODUCTION_1 );
					}
				}
				break;
			}
			break;
		}
	}
	
	/// <summary>
	/// Moves the castle-building and room-selection steps on from castle room events. Selecting the
	/// expected room type advances, deselecting or selecting another room falls back to the
	/// selection step, and a finished construction jumps to the next dialog and closes the cantor
	/// popup.
	/// </summary>
	void OnCastleRoomEvent( CastleManager.RoomEventType roomEventState, GameObject roomRef )
	{	
		switch((ETutorialState) _stateMachine.GetCurrentState())
		{
		case ETutorialState.PLACE_ROOM_1:
			if( roomEventState == CastleManager.RoomEventType.ROOM_CREATED )
			{
				// A new room created during placement is moved to a fixed grid position (9, 4 here
				// and 9, 6 in PLACE_ROOM_2), so the tutorial's room always ends up in the same
				// spot.
				Singleton.CastleManager.TutorialMoveSelectedRoomToPosition( 9, 4 );
			}
			break;
		
		case ETutorialState.SELECT_CROSSBOW_ROOM:
			// The room type is read from the event's room object, so an event for the wrong room
			// type leaves the step unchanged.
			if( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
			    roomRef.GetComponent<BaseRoom>().RoomType == DataManager.CastleDataManager.CastleData.RoomType.ARCHER )
			{	
				SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_1 );
			}
			else if( roomEventState == CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED )
			{
				SetState( ETutorialState.DIALOG_BOX_21 );
				// A construction can finish while the player is still choosing the room. The
				// dialog is shown anyway and a cantor popup that is open or opening is hidden.
				if( Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress() )
				{ 
					Singleton.GuiManager.Popups.CantorPopup.Hide(0.2f);
				}
			}
			break;
		
		// During the boost and payment steps, losing the archer selection means the boost button
		// is no longer on screen, so the step falls back to selecting the crossbow room.
		case ETutorialState.WAIT_FOR_ROOM_FINISH_1:
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_1:
			if( roomEventState == CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED )
			{
				SetState( ETutorialState.DIALOG_BOX_21 );
				if( Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress() )
				{ 
					Singleton.GuiManager.Popups.CantorPopup.Hide(0.2f);
				}
			}
			else if( roomEventState == CastleManager.RoomEventType.ROOM_DESELECTED || 
			    ( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
			    roomRef.GetComponent<BaseRoom>().RoomType != DataManager.CastleDataManager.CastleData.RoomType.ARCHER ) )
			{
				SetState( ETutorialState.SELECT_CROSSBOW_ROOM );
			}
			break;
		
		case ETutorialState.PLACE_ROOM_2:
			if( roomEventState == CastleManager.RoomEventType.ROOM_CREATED )
			{
				Singleton.CastleManager.TutorialMoveSelectedRoomToPosition( 9, 6 );
			}
			break;
		
		case ETutorialState.SELECT_FORTIFICATION_ROOF:
			if( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
			    roomRef.GetComponent<BaseRoom>().RoomType == DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOF )
			{	
				SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_2 );
			}
			else if( roomEventState == CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED )
			{
				SetState( ETutorialState.DIALOG_BOX_7 );
				if( Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress() )
				{ 
					Singleton.GuiManager.Popups.CantorPopup.Hide(0.2f);
				}
			}
			break;
			
		case ETutorialState.WAIT_FOR_ROOM_FINISH_2:
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_2:
			if( roomEventState == CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED )
			{
				SetState( ETutorialState.DIALOG_BOX_7 );
				if( Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress() )
				{ 
					Singleton.GuiManager.Popups.CantorPopup.Hide(0.2f);
				}
			}
			else if( roomEventState == CastleManager.RoomEventType.ROOM_DESELECTED || 
				( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
					roomRef.GetComponent<BaseRoom>().RoomType != DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOF ) )
			{
				SetState( ETutorialState.SELECT_FORTIFICATION_ROOF );
			}
			break;
		
		// The player tapped the armory from the castle; the next step exposes the armory button on
		// the room's menu.
		case ETutorialState.SELECT_AMMO_FORGE_1:
			
			if( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
			    roomRef.GetComponent<BaseRoom>().RoomType == DataManager.CastleDataManager.CastleData.RoomType.ARMORY )
			{
				SetState( ETutorialState.SELECT_AMMO_OPTION_1 );
			}
			break;
			
		// The production steps depend on the armory being selected. Deselecting it goes back to
		// choosing the forge.
		case ETutorialState.SELECT_AMMO_PRODUCTION_1:
		case ETutorialState.WAIT_FOR_AMMO_FINISH_1:
			
			if( roomEventState == CastleManager.RoomEventType.ROOM_DESELECTED && 
			    roomRef.GetComponent<BaseRoom>().RoomType == DataManager.CastleDataManager.CastleData.RoomType.ARMORY )
			{
				SetState( ETutorialState.SELECT_AMMO_FORGE_1 );
			}
			break;
	
		// Any room event at all while the armory button is exposed returns to SELECT_AMMO_FORGE_1,
		// whatever the event type or room.
		case ETutorialState.SELECT_AMMO_OPTION_1:
			SetState( ETutorialState.SELECT_AMMO_FORGE_1 );
			break;
		
		// THRONE ROOM UPGRADE
		case ETutorialState.SELECT_THRONE_ROOM_1:
			// Selecting the throne room opens the upgrade path; deselecting or selecting another
			// room while the upgrade button is shown returns here.
			if( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
			    roomRef.GetComponent<BaseRoom>().RoomType == DataManager.CastleDataManager.CastleData.RoomType.THRONE )
			{
				SetState( ETutorialState.SELECT_UPGRADE_BUTTON_1 );
			}
			break;
			
		case ETutorialState.SELECT_UPGRADE_BUTTON_1:
			if( roomEventState == CastleManager.RoomEventType.ROOM_DESELECTED || 
			    ( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
					roomRef.GetComponent<BaseRoom>().RoomType != DataManager.CastleDataManager.CastleData.RoomType.THRONE ) )
			{
				SetState( ETutorialState.SELECT_THRONE_ROOM_1 );
			}
			break;
		
		// In the second throne selection, choosing the throne resumes the construction wait, and a
		// construction that finishes first goes straight to DIALOG_BOX_23.
		case ETutorialState.SELECT_THRONE_ROOM_2:
			if( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
			    roomRef.GetComponent<BaseRoom>().RoomType == DataManager.CastleDataManager.CastleData.RoomType.THRONE )
			{	
				SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_3 );
			}
			else if( roomEventState == CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED )
			{
				SetState( ETutorialState.DIALOG_BOX_23 );
				if( Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress() )
				{ 
					Singleton.GuiManager.Popups.CantorPopup.Hide(0.2f);
				}
			}
			break;
			
		case ETutorialState.WAIT_FOR_ROOM_FINISH_3:
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_4:
			if( roomEventState == CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED )
			{
				SetState( ETutorialState.DIALOG_BOX_23 );
				if( Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress() )
				{ 
					Singleton.GuiManager.Popups.CantorPopup.Hide(0.2f);
				}
			}
			else if( roomEventState == CastleManager.RoomEventType.ROOM_DESELECTED || 
			    	( roomEventState == CastleManager.RoomEventType.ROOM_SELECTED && 
			    		roomRef.GetComponent<BaseRoom>().RoomType != DataManager.CastleDataManager.CastleData.RoomType.THRONE ) )
			{
				SetState( ETutorialState.SELECT_THRONE_ROOM_2 );
			}
			break;
		
		}
	}
	
	/// <summary>
	/// Advances the tutorial on clicks from the mask and from exposed controls. Dialog steps move
	/// on for any click they receive. Button steps first check the clicked control's tutorial tag,
	/// then remove this handler from that button, perform the game action the tutorial took over
	/// (open a popup, confirm a placement, change scene), and set the next state.
	/// </summary>
	void OnTutorialButtonClick( GameObject button )
	{
		switch( GetState() )
		{
		case ETutorialState.DIALOG_BOX_1:
			// With no username yet, the login popup is shown first. Otherwise the story goes
			// straight on.
			if( Singleton.DataManager.ProfileManager.JSONData.username == string.Empty )
			{
				SetState( ETutorialState.LOGIN_WINDOW );
			}
			else
			{
				SetState( ETutorialState.DIALOG_BOX_2 );
			}
			break;	
		
		case ETutorialState.DIALOG_BOX_2:
			SetState(ETutorialState.DIALOG_BOX_3);
			break;	
		
		case ETutorialState.DIALOG_BOX_3:
			SetState(ETutorialState.DIALOG_BOX_4);
			break;	
				
		case ETutorialState.DIALOG_BOX_4:
			SetState(ETutorialState.DIALOG_BOX_5);
			break;	
		
		case ETutorialState.DIALOG_BOX_5:
			SetState(ETutorialState.DIALOG_BOX_6);
			break;	
		case ETutorialState.DIALOG_BOX_6:
			// A castle that already has an archer room skips building it and continues at
			// DIALOG_BOX_21.
			if( Singleton.DataManager.CastleManager.Viewer.GetRoomTypeCountInCastle( DataManager.CastleDataManager.CastleData.RoomType.ARCHER ) == 0 )
			{
				SetState(ETutorialState.OPEN_SHOP_1);
			}
			else
			{
				SetState( ETutorialState.DIALOG_BOX_21 );
			}
			break;			
			
		case ETutorialState.OPEN_SHOP_1:
			// The click must come from the shop button. In this state the mask is not shown, so
			// other clicks can only come from controls whose handlers were not removed.
			if( button.GetComponent<TutorialControl>() != null &&
			   button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_SHOP_BUTTON )
			{
				// The handler is removed at once so a second click cannot open the shop twice.
				// DEINIT's unexpose removes it again, which is harmless.
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.SHOP_POPUP, 
				                             new ShopPopup.ShopPpopupParams(ShopPopup.EShopCategory.SHOP_DEFENCE, 
				                                                            0, true, 0.2f), true );
				SoundManager.PlaySFX("fxGuiEnterShop");
				SetState( ETutorialState.SELECT_SHOP_ROOM_1 );
			}
			break;
		
		case ETutorialState.SELECT_SHOP_ROOM_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_SHOP_CROSSBOW_ROOM_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				SetState( ETutorialState.PLACE_ROOM_1 );
			}
			break;
		
		case ETutorialState.PLACE_ROOM_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_ACCEPT_ROOM_PLACEMENT_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				// The tutorial confirms the placement itself, then moves to the boost button for
				// the new room.
				Singleton.CastleManager.ConfirmNewRoomPlacement();
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_ROOM_PLACED);
				SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_1 );
			}
			break;
			
		case ETutorialState.WAIT_FOR_ROOM_FINISH_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				MainSceneLayout mainScene = FindObjectOfType(typeof(MainSceneLayout)) as MainSceneLayout;
				// Boosting is shown by opening the popup of the main scene's premium button.
				// CONFIRM_CANTOR_PAYMENT_1 then waits for it to hide or for the construction to
				// finish.
				mainScene.PremiumButton.GetComponent<PremiumButton>().ShowPopup();
				SetState( ETutorialState.CONFIRM_CANTOR_PAYMENT_1 );
			}
			break;
		
		// Only logs the payment click. The state changes when OnCastleRoomEvent sees the
		// construction finish or when PROGRESS sees the cantor popup hide.
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_ROOM_FINISH_NOW);
			}
			break;
		
		case ETutorialState.DIALOG_BOX_21:
			// Here only the mask advances. A confirm-button click can still arrive here because
			// the construction may finish before its popup closes, so that click is just logged.
			if( button.name == "maskButton" )
			{
				// With exactly one fortification roof in the castle, the second room is built
				// through OPEN_SHOP_2. Any other count goes straight to DIALOG_BOX_7.
				if( Singleton.DataManager.CastleManager.Viewer.GetRoomTypeCountInCastle( DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOF ) == 1 )
				{
					SetState(ETutorialState.OPEN_SHOP_2);
				}
				else
				{
					SetState( ETutorialState.DIALOG_BOX_7 );
				}
			}
			else if( button.GetComponent<TutorialControl>() != null &&
					button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_ROOM_FINISH_NOW);
			}
			break;	
			
		case ETutorialState.OPEN_SHOP_2:
			if( button.GetComponent<TutorialControl>() != null &&
			   button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_SHOP_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.SHOP_POPUP,
				                             new ShopPopup.ShopPpopupParams(ShopPopup.EShopCategory.SHOP_FORTIFICATIONS, 
				                                                            0, true, 0.2f), true );
				SoundManager.PlaySFX("fxGuiEnterShop");
				SetState( ETutorialState.SELECT_SHOP_ROOM_2 );
			}
			break;
		
		case ETutorialState.SELECT_SHOP_ROOM_2:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_SHOP_FORTIFICATION_ROOM_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				SetState( ETutorialState.PLACE_ROOM_2 );
			}
			break;
		
		case ETutorialState.PLACE_ROOM_2:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_ACCEPT_ROOM_PLACEMENT_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				Singleton.CastleManager.ConfirmNewRoomPlacement();
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_ROOM_2_PLACED);
				SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_2 );
			}
			break;
			
		case ETutorialState.WAIT_FOR_ROOM_FINISH_2:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				MainSceneLayout mainScene = FindObjectOfType(typeof(MainSceneLayout)) as MainSceneLayout;
				mainScene.PremiumButton.GetComponent<PremiumButton>().ShowPopup();
				SetState( ETutorialState.CONFIRM_CANTOR_PAYMENT_2 );
			}
			break;
		
		case ETutorialState.DIALOG_BOX_7:
			// Only a mask click starts the attack sequence, so the other clicks this state
			// receives do not move on.
			if (button.name == "maskButton")
			{
				SetState(ETutorialState.SHOTS_FIRED_1);
			}
			break;

		case ETutorialState.DIALOG_BOX_8:
			SetState(ETutorialState.ENEMY_CATAPULT);
			break;
			
		case ETutorialState.DIALOG_BOX_9:
			SetState(ETutorialState.DIALOG_BOX_10);
			break;		
		
		case ETutorialState.DIALOG_BOX_10:
			SetState(ETutorialState.DIALOG_BOX_11);
			break;
		
		case ETutorialState.DIALOG_BOX_11:
			SetState(ETutorialState.DIALOG_BOX_12);
			break;

		case ETutorialState.DIALOG_BOX_12:
			SetState(ETutorialState.DIALOG_BOX_13);
			break;	
		
		case ETutorialState.DIALOG_BOX_13:
			SetState(ETutorialState.DIALOG_BOX_14);
			break;	
		
		case ETutorialState.DIALOG_BOX_14:
			// Players who already store 20 or more fast projectiles skip the forge steps.
			if( Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInStorage() < PROJECTILES_TO_PRODUCE )
			{
				SetState( ETutorialState.SELECT_AMMO_FORGE_1 );
			}
			else
			{
				SetState( ETutorialState.DIALOG_BOX_15 );
			}
			break;		
			
		case ETutorialState.SELECT_AMMO_OPTION_1:
			if( button.GetComponent<TutorialControl>() != null &&
			   button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_ARMORY_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				// The armory popup is opened for the selected room with a callback.
				// OnTutorialArmoryOpened picks production or boosting after it opens, based on
				// what is already queued.
				Usefull.ShortCalls.ShowPopupWithCallback(PopupManager.EPopupType.ARMORY_POPUP, 
				                             new ArmoryPopup.ArmoryPopupParams(Singleton.CastleManager.GetSelectedRoomData(), false, 0.2f), 
				                             OnTutorialArmoryOpened, false );
			}
			break;
		
		case ETutorialState.WAIT_FOR_AMMO_FINISH_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_BOOST_AMMO_PRODUCTION_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				SetState( ETutorialState.CONFIRM_CANTOR_PAYMENT_3 );
			}
			break;
			
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_3:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_AMMO_FINISH_NOW);
			}
			break;
		
		case ETutorialState.DIALOG_BOX_15:
			if (button.name == "maskButton")
			{
				SetState( ETutorialState.DIALOG_BOX_16 );
			}
			else if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_CONFIRM_CANTOR_PAY_BUTTON )
			{
				Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_AMMO_FINISH_NOW);
			}
			break;		
			
		case ETutorialState.DIALOG_BOX_16:
			// Uses the server-reported flag. A player whose tutorial fight is already done skips
			// the map and the battle.
			if( ! _bIsTutorialFightComplete )
			{
				SetState(ETutorialState.SELECT_MAP_BUTTON_1);
			}
			else
			{
				SetState( ETutorialState.DIALOG_BOX_19 );
			}
			break;		
		
		case ETutorialState.SELECT_MAP_BUTTON_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_MAP_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				// The scene change is requested before the state is set. OnSceneLoad moves
				// WAIT_FOR_SCENE_CHANGE_1 on to SELECT_MAP_ENEMY_1 when the map scene finishes
				// loading.
				Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_MAP);
				SetState( ETutorialState.WAIT_FOR_SCENE_CHANGE_1 );
			}
			break;
		case ETutorialState.SELECT_MAP_ENEMY_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_MAP_ENEMY_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				SetState( ETutorialState.SELECT_ATTACK_BUTTON_1 );
			}
			break;
		case ETutorialState.SELECT_ATTACK_BUTTON_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_MAP_ATTACK_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				// No scene change is requested here. The step waits in WAIT_FOR_SCENE_CHANGE_2
				// until OnSceneLoad reports that a scene has finished loading.
				SetState( ETutorialState.WAIT_FOR_SCENE_CHANGE_2 );
			}
			break;
			
		case ETutorialState.SELECT_QUICK_SHOT_BUTTON:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_BATTLE_QUICK_SHOT_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				SetState( ETutorialState.WAIT_FOR_SCENE_CHANGE_3 );
			}
			break;	
			
		case ETutorialState.DIALOG_BOX_17:
			SetState(ETutorialState.DIALOG_BOX_18);
			break;	
			
		case ETutorialState.DIALOG_BOX_18:
			SetState(ETutorialState.SELECT_MY_CASTLE_BUTTON);
			break;
			
			
		case ETutorialState.SELECT_MY_CASTLE_BUTTON:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_MAP_MY_CASTLE_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_MAIN);
				// Leaving the map for the castle also turns on the inventory's new-item mark in
				// temporary data.
				Singleton.DataManager.TemporaryManager.Writer.SetInventoryNewInventoryItemMarkToShow(true);
				SetState( ETutorialState.WAIT_FOR_SCENE_CHANGE_4 );
			}
			break;	
				
		case ETutorialState.DIALOG_BOX_19:
			SetState(ETutorialState.DIALOG_BOX_20);
			break;	
			
		case ETutorialState.DIALOG_BOX_20:
			SetState(ETutorialState.DIALOG_BOX_22);
			break;
			
		case ETutorialState.DIALOG_BOX_22:
			
			// Only a throne room still at level 1 goes through the upgrade steps. Otherwise the
			// tutorial moves on to DIALOG_BOX_23.
			if( Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel() == 1 )
			{
				SetState( ETutorialState.SELECT_THRONE_ROOM_1 );
			}
			else
			{
				SetState( ETutorialState.DIALOG_BOX_23 );
			}
			break;
			
		case ETutorialState.SELECT_UPGRADE_BUTTON_1:
			if( button.GetComponent<TutorialControl>() != null &&
			   button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_UPGRADE_ROOM_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.UPGRADE_POPUP, 
				                             new UpgradePopup.UpgradePopupParams(Singleton.CastleManager.GetSelectedRoomData(),
				                                                                 null, 0.2f), false );
				
				// The popup is opened before the state changes. CONFIRM_UPGRADE_1 then exposes the
				// confirm button once the popup exists.
				SetState( ETutorialState.CONFIRM_UPGRADE_1 );
			}
			break;
		
		case ETutorialState.CONFIRM_UPGRADE_1:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_UPGRADE_CONFIRM_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				SetState( ETutorialState.WAIT_FOR_ROOM_FINISH_3 );
			}
			break;
			
		case ETutorialState.WAIT_FOR_ROOM_FINISH_3:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				MainSceneLayout mainScene = FindObjectOfType(typeof(MainSceneLayout)) as MainSceneLayout;
				mainScene.PremiumButton.GetComponent<PremiumButton>().ShowPopup();
				SetState( ETutorialState.CONFIRM_CANTOR_PAYMENT_4 );
			}
			break;
			
		case ETutorialState.DIALOG_BOX_23:
			SetState(ETutorialState.DIALOG_BOX_24);
			break;	
			
		case ETutorialState.DIALOG_BOX_24:
			SetState(ETutorialState.SELECT_ACHIEVEMENTS_BUTTON);
			break;
		
		case ETutorialState.SELECT_ACHIEVEMENTS_BUTTON:
			if( button.GetComponent<TutorialControl>() != null &&
				button.GetComponent<TutorialControl>().tutorialControlType == ETutorialControlType.TUT_ACHIEVEMENTS_BUTTON )
			{
				button.GetComponent<BaseButton>().OnClickAction -= OnTutorialButtonClick;
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.ACHIEVEMENT_POPUP, 
				                             new AchievementPopup.AchievementPopupParams(0.2f), false );
				
				SetState( ETutorialState.WAIT_FOR_ACHIEVEMENT_WINDOW_CLOSE );
			}
			break;
		
		// The last click ends the tutorial through TUTORIAL_END's INIT.
		case ETutorialState.DIALOG_BOX_25:
			SetState(ETutorialState.TUTORIAL_END);
			break;
			
		}
	}
	
	/// <summary>
	/// Every state except TUTORIAL_INIT is posted to the server and written into the profile, which
	/// is then pushed at once, before the machine switches. force is passed through to ChangeState,
	/// and OnTutorialProjectileHit uses it to enter CROSSBOW_ROOM_ATTACKS again while already in
	/// it.
	/// </summary>
	void SetState( ETutorialState state, bool force = false )
	{
		if( state != ETutorialState.TUTORIAL_INIT )
		{
			// Saving first means the stored step is the one being entered, which
			// ResolveKeyTutorialStateToStartFrom reads on a later start.
			Usefull.Request.PostTutorialProgress( (int)state );
			Singleton.DataManager.ProfileManager.JSONData.currentTutorialState = (int)state;
			Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
			
		}

		_stateMachine.ChangeState((int)state, force);
	}
	
	ETutorialState GetState()
	{
		return (ETutorialState)_stateMachine.GetCurrentState();
	}
	
	/// <summary>
	/// Hooked in PULL_CATAPULT's INIT and removed in its DEINIT, so only the first drag during that
	/// step moves on.
	/// </summary>
	void OnCatapultStartDrag()
	{
		SetState( ETutorialState.DESTROY_ARCHER );
	}
	
	/// <summary>
	/// Only the destruction of an ARCHER room during DESTROY_ARCHER moves on. The handler is
	/// registered and unregistered by that state.
	/// </summary>
	void OnBattleRoomDestroyed( BaseRoomBattle.RoomBatlleEvent evt )
	{
		if( evt.roomEventType == BaseRoomBattle.RoomBatlleEvent.RoomBattleEventType.DESTROYED &&
		    evt.roomType == DataManager.CastleDataManager.CastleData.RoomType.ARCHER )
		{
			SetState( ETutorialState.SELECT_QUICK_SHOT_BUTTON );
		}
	}
	
	/// <summary>
	/// The handler removes itself so it fires once. The state check avoids saving and switching
	/// again when the quick shot click has already set WAIT_FOR_SCENE_CHANGE_3.
	/// </summary>
	void OnTutorialBattleEnd()
	{
		Singleton.BattleManager.OnBattleEndConditionDetected -= OnTutorialBattleEnd;
		if( GetState() != ETutorialState.WAIT_FOR_SCENE_CHANGE_3)
		{
			SetState(ETutorialState.WAIT_FOR_SCENE_CHANGE_3);
		}
	}
	
	/// <summary>
	/// Fires once per hook: it removes itself and hands the player to the catapult-drag step.
	/// </summary>
	void OnTutorialBattleBegin()
	{
		Singleton.BattleManager.OnBattleBegin -= OnTutorialBattleBegin;
		SetState( ETutorialState.PULL_CATAPULT );
	}
	
	/// <summary>
	/// Grants the ammo both locally through DebugAddSpecifiedAmmo and on the server through
	/// PostFreeTutorialAmmo.
	/// </summary>
	void TutorialProjectileAdd( string projId, int amount )
	{
		Singleton.ProjectileManager.DebugAddSpecifiedAmmo( projId, amount );
		Usefull.Request.PostFreeTutorialAmmo( projId, amount, null, null );
	}
	
	/// <summary>
	/// Each hit shakes the camera and moves the scripted attack on from its current step. Hits in
	/// any other state only shake.
	/// </summary>
	void OnTutorialProjectileHit( TutorialProjectile.TutorialProjectileType evtType )
	{
		Singleton.CameraManager.GameCamera.Shake( 0.5f, BaseCamera.ECameraCurve.CURVE_SHAKE, 0.5f );
		
		switch( GetState() )
		{
		case ETutorialState.SHOTS_FIRED_1:
			SetState( ETutorialState.SHOTS_FIRED_2 );
			break;
		case ETutorialState.SHOTS_FIRED_2:
			SetState( ETutorialState.DIALOG_BOX_8 );
			break;
		case ETutorialState.CROSSBOW_ROOM_ATTACKS:
		{
			Singleton.CameraManager.GameCamera.ZoomTo( Singleton.CameraManager.GameCamera.GetCurrentOrthoSize() - 1f,
			                                           BaseCamera.ECameraCurve.CURVE_ACCELERATE, 0.1f );
			
			// Trace: INIT sets the count to 1, the hit re-enters with force and INIT makes 2, the
			// next hit makes 3, and the third hit moves to ENEMY_CATAPULT_DESTROYED, so three
			// bolts are fired. Each hit also zooms in by 1.
			if( _crossbowShots == 3 )
			{
				SetState( ETutorialState.ENEMY_CATAPULT_DESTROYED );
			}
			else
			{
				SetState( ETutorialState.CROSSBOW_ROOM_ATTACKS, true );
			}
			break;
		}
		}
	}
	
	/// <summary>
	/// Set up in ENEMY_CATAPULT once the pan to the catapult ends. That state's DEINIT removes it.
	/// </summary>
	void OnGameCameraMoveEnd()
	{
		SetState( ETutorialState.CROSSBOW_ROOM_ATTACKS );
	}
	
	void OnTutorialProjectileFired( GameObject projectileRef )
	{
		Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.TUTORIAL_SHOT);
	}
	
	/// <summary>
	/// Unsubscribes itself, then goes to the snapshot check after a successful login or to the
	/// first dialog after a failed one.
	/// </summary>
	void OnGoogleAccountLogin( bool result )
	{
		SnapshotHelper.OnUserLoginEvent -= OnGoogleAccountLogin;
		if (result)
		{
			SetState( ETutorialState.GOOGLE_ANDROID_SNAPSHOT_CHECK );
		}
		else 
		{
			SetState( ETutorialState.DIALOG_BOX_1 );
		}
		
	}
	
	/// <summary>
	/// Unsubscribes itself. A loaded snapshot leads to a yes/no question; a failed load continues
	/// at DIALOG_BOX_1.
	/// </summary>
	void OnGoogleSnapshotLoaded( bool result )
	{
		SnapshotHelper.OnSnapshotLoadedEvent -= OnGoogleSnapshotLoaded;
		if (result)
		{
			// Declared as null first so the anonymous method can refer to its own variable and
			// unsubscribe itself from OnYesNoChoosen.
			MessagePopup.YesNoChoosen AskIfYouWantToLoadFromSave = null;
			AskIfYouWantToLoadFromSave = delegate( bool bResult )
			{ 
				if (bResult)
				{
					// Accepting reads the saved credentials and loads the application-start scene.
					// OnSceneLoad's BEGIN for that scene resets the tutorial, so a new machine
					// starts from the restored profile.
					SnapshotHelper.ReadCredentials();
					Singleton.ScenesManager.ChangeScene( ScenesManager.ESceneType.SCENE_APPLICATION_START );
				}
				else 
				{
					SetState( ETutorialState.DIALOG_BOX_1 );
				}
				// Either answer removes the handler from the message popup, provided Popups still
				// exists.
				if( Singleton.GuiManager.Popups != null )
				{
					Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= AskIfYouWantToLoadFromSave;
				}
				return;
			};
			
			Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += AskIfYouWantToLoadFromSave;
			Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP, 
			                             new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_CUSTOM,
			                                                            MessagePopup.EMessegeType.MESSAGE_QUESTION,
			                                                            Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_32"),
			                                                            Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_17"),
			                                                            false, 0.2f),
			                             false );	
		}
		else
		{
			SetState( ETutorialState.DIALOG_BOX_1 );
		}
		
	}
	
	/// <summary>
	/// Maps a saved step to a checkpoint that can be replayed after a restart, usually the dialog
	/// that opens that step's section. Some checkpoints depend on castle contents, stored ammo,
	/// throne level or the server's fight flag, so steps already done are skipped.
	/// </summary>
	ETutorialState ResolveKeyTutorialStateToStartFrom( ETutorialState lastPlayersSavedState, bool isTutorialFightComplete )
	{
		switch( lastPlayersSavedState )
		{
		// A profile saved at TUTORIAL_INIT runs the first-time preparation.
		case ETutorialState.TUTORIAL_INIT:
			
			return ETutorialState.FIRST_TIME_PREPARE_FOR_TUTORIAL;
			
		// Steps from preparation to login all resume at the first dialog, so the login and
		// username checks run again.
		case ETutorialState.FIRST_TIME_PREPARE_FOR_TUTORIAL:
		case ETutorialState.DIALOG_BOX_1:
		case ETutorialState.LOGIN_WINDOW:
		case ETutorialState.GOOGLE_ANDROID_ACCOUNT_CHECK:
		case ETutorialState.GOOGLE_ANDROID_SNAPSHOT_CHECK:
			
			return ETutorialState.DIALOG_BOX_1;
			
		case ETutorialState.DIALOG_BOX_2:
		case ETutorialState.DIALOG_BOX_3:
		case ETutorialState.DIALOG_BOX_4: 
		case ETutorialState.DIALOG_BOX_5: 
			return ETutorialState.DIALOG_BOX_3;
			
		// If the player has no archer room, the building section starts again at DIALOG_BOX_6.
		// Otherwise the story resumes after it, at DIALOG_BOX_21.
		case ETutorialState.DIALOG_BOX_6:
		case ETutorialState.OPEN_SHOP_1:
		case ETutorialState.SELECT_SHOP_ROOM_1: 
		case ETutorialState.PLACE_ROOM_1: 
			
			// if user removed room
			if( Singleton.DataManager.CastleManager.Viewer.GetRoomTypeCountInCastle( DataManager.CastleDataManager.CastleData.RoomType.ARCHER ) == 0 )
			{
				return ETutorialState.DIALOG_BOX_6;
			}
			return ETutorialState.DIALOG_BOX_21;
			
		case ETutorialState.SELECT_CROSSBOW_ROOM:
		case ETutorialState.WAIT_FOR_ROOM_FINISH_1: 
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_1: 
		case ETutorialState.DIALOG_BOX_21: 
			return ETutorialState.DIALOG_BOX_21;
		
		case ETutorialState.OPEN_SHOP_2:
		case ETutorialState.SELECT_SHOP_ROOM_2: 
		case ETutorialState.PLACE_ROOM_2: 
			// Mirrors the DIALOG_BOX_21 click: with exactly one fortification roof the tutorial
			// resumes at DIALOG_BOX_21, otherwise at DIALOG_BOX_7.
			if( Singleton.DataManager.CastleManager.Viewer.GetRoomTypeCountInCastle( DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOF ) == 1 )
			{
				return ETutorialState.DIALOG_BOX_21;
			}
			return ETutorialState.DIALOG_BOX_7;
			
		// Everything from the second construction through the scripted attack resumes at
		// DIALOG_BOX_7, so the whole attack sequence replays.
		case ETutorialState.SELECT_FORTIFICATION_ROOF:
		case ETutorialState.WAIT_FOR_ROOM_FINISH_2:
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_2: 
		case ETutorialState.DIALOG_BOX_7: 
		case ETutorialState.SHOTS_FIRED_1: 
		case ETutorialState.SHOTS_FIRED_2: 
		case ETutorialState.DIALOG_BOX_8: 
		case ETutorialState.ENEMY_CATAPULT: 
		case ETutorialState.CROSSBOW_ROOM_ATTACKS: 
		case ETutorialState.ENEMY_CATAPULT_DESTROYED: 
			
			return ETutorialState.DIALOG_BOX_7;
			
		case ETutorialState.DIALOG_BOX_9: 
		case ETutorialState.DIALOG_BOX_10: 
		case ETutorialState.DIALOG_BOX_11: 
			return ETutorialState.DIALOG_BOX_9;
			
		// Example: saved at SELECT_AMMO_PRODUCTION_1 with 12 fast projectiles stored resumes at
		// DIALOG_BOX_12. With 20 stored it resumes at DIALOG_BOX_15, since 20 is not below
		// PROJECTILES_TO_PRODUCE.
		case ETutorialState.DIALOG_BOX_12: 
		case ETutorialState.DIALOG_BOX_13: 
		case ETutorialState.DIALOG_BOX_14: 
			
		case ETutorialState.SELECT_AMMO_FORGE_1: 
		case ETutorialState.SELECT_AMMO_OPTION_1: 
		case ETutorialState.SELECT_AMMO_PRODUCTION_1: 
		case ETutorialState.WAIT_FOR_AMMO_FINISH_1: 
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_3: 
			
			if( Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInStorage() < PROJECTILES_TO_PRODUCE )
			{
				return ETutorialState.DIALOG_BOX_12;
			}
			else
			{
				return ETutorialState.DIALOG_BOX_15;
			}	
			
		// The whole map and battle section restarts from DIALOG_BOX_16, or continues at
		// DIALOG_BOX_19 when the server reports the tutorial fight as done.
		case ETutorialState.DIALOG_BOX_15: 
		case ETutorialState.DIALOG_BOX_16: 
		case ETutorialState.SELECT_MAP_BUTTON_1:
		case ETutorialState.WAIT_FOR_SCENE_CHANGE_1:
		case ETutorialState.SELECT_MAP_ENEMY_1: 
		case ETutorialState.SELECT_ATTACK_BUTTON_1:
		case ETutorialState.WAIT_FOR_SCENE_CHANGE_2:
		case ETutorialState.SELECT_AMMO_1: 
		case ETutorialState.PULL_CATAPULT: 
		case ETutorialState.DESTROY_ARCHER: 
		case ETutorialState.SELECT_QUICK_SHOT_BUTTON: 
		case ETutorialState.WAIT_FOR_SCENE_CHANGE_3: 
		case ETutorialState.DIALOG_BOX_17:  
		case ETutorialState.DIALOG_BOX_18: 
		case ETutorialState.SELECT_MY_CASTLE_BUTTON: 
		case ETutorialState.WAIT_FOR_SCENE_CHANGE_4: 
		case ETutorialState.DIALOG_BOX_19: 
		case ETutorialState.DIALOG_BOX_20: 
			
			if( isTutorialFightComplete )
			{
				return ETutorialState.DIALOG_BOX_19;
			}
			else
			{
				return ETutorialState.DIALOG_BOX_16;
			}
			
		// With the throne still at level 1 the upgrade steps are replayed from DIALOG_BOX_22.
		// Otherwise the tutorial resumes at DIALOG_BOX_23.
		case ETutorialState.DIALOG_BOX_22: 
		case ETutorialState.SELECT_THRONE_ROOM_1: 
		case ETutorialState.SELECT_UPGRADE_BUTTON_1: 
		case ETutorialState.CONFIRM_UPGRADE_1: 
			
			if( Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel() == 1 )
			{
				return ETutorialState.DIALOG_BOX_22;
			}
			return ETutorialState.DIALOG_BOX_23;
			
		case ETutorialState.SELECT_THRONE_ROOM_2:
		case ETutorialState.WAIT_FOR_ROOM_FINISH_3:
		case ETutorialState.CONFIRM_CANTOR_PAYMENT_4: 
		case ETutorialState.DIALOG_BOX_23: 
			return ETutorialState.DIALOG_BOX_23;
			
		case ETutorialState.DIALOG_BOX_24: 
		case ETutorialState.SELECT_ACHIEVEMENTS_BUTTON:
			return ETutorialState.DIALOG_BOX_24;
		
		case ETutorialState.WAIT_FOR_ACHIEVEMENT_WINDOW_CLOSE:
		case ETutorialState.DIALOG_BOX_25: 
			return ETutorialState.DIALOG_BOX_25;
			
		// TUTORIAL_END and the count value reach here. OnSceneLoad does not start a machine for a
		// profile saved at TUTORIAL_END; any such value is logged as an error and ends the
		// tutorial.
		default:
			
			DebugUtils.LogError("Shouldn't get here! " + lastPlayersSavedState.ToString() );
			return ETutorialState.TUTORIAL_END;
		}
	}
	
	/// <summary>
	/// Tells whether the current state's scene is loaded. OnProcessStateAndPhase skips a phase when
	/// this is false. Most steps are tied to the main, map or battle scene, and the main-scene
	/// steps up to the map button also need a fully initialized castle.
	/// </summary>
	private bool CheckAllTutorialStateConditions(ETutorialState currentState)
	{
		// While the application resets, no step runs, whatever its scene.
		if (Singleton.ScenesManager.IsApplicationResetting)
		{
			return false;
		}
		
		switch(currentState)
		{
			case ETutorialState.DIALOG_BOX_1:
			case ETutorialState.LOGIN_WINDOW:
			case ETutorialState.DIALOG_BOX_2:
			case ETutorialState.DIALOG_BOX_3:
			case ETutorialState.DIALOG_BOX_4:
			case ETutorialState.DIALOG_BOX_5:
			case ETutorialState.DIALOG_BOX_6:
			case ETutorialState.OPEN_SHOP_1:
			case ETutorialState.SELECT_SHOP_ROOM_1:
			case ETutorialState.PLACE_ROOM_1:
			case ETutorialState.SELECT_CROSSBOW_ROOM:
			case ETutorialState.WAIT_FOR_ROOM_FINISH_1:
			case ETutorialState.CONFIRM_CANTOR_PAYMENT_1:
			case ETutorialState.DIALOG_BOX_21:
			case ETutorialState.OPEN_SHOP_2:
			case ETutorialState.SELECT_SHOP_ROOM_2:
			case ETutorialState.PLACE_ROOM_2:
			case ETutorialState.SELECT_FORTIFICATION_ROOF:
			case ETutorialState.WAIT_FOR_ROOM_FINISH_2:
			case ETutorialState.CONFIRM_CANTOR_PAYMENT_2:
			case ETutorialState.DIALOG_BOX_7:
			case ETutorialState.SHOTS_FIRED_1:
			case ETutorialState.SHOTS_FIRED_2:
			case ETutorialState.DIALOG_BOX_8:
			case ETutorialState.ENEMY_CATAPULT:
			case ETutorialState.CROSSBOW_ROOM_ATTACKS:
			case ETutorialState.ENEMY_CATAPULT_DESTROYED:
			case ETutorialState.DIALOG_BOX_9:
			case ETutorialState.DIALOG_BOX_10:
			case ETutorialState.DIALOG_BOX_11:
			case ETutorialState.DIALOG_BOX_12:
			case ETutorialState.DIALOG_BOX_13:
			case ETutorialState.DIALOG_BOX_14:
			case ETutorialState.SELECT_AMMO_FORGE_1:
			case ETutorialState.SELECT_AMMO_OPTION_1:
			case ETutorialState.SELECT_AMMO_PRODUCTION_1:
			case ETutorialState.WAIT_FOR_AMMO_FINISH_1:
			case ETutorialState.CONFIRM_CANTOR_PAYMENT_3:
			case ETutorialState.DIALOG_BOX_15:
			case ETutorialState.DIALOG_BOX_16:
			case ETutorialState.SELECT_MAP_BUTTON_1:
				// The castle steps also require CastleManager.IsFullyInitialized, because they
				// read rooms and ammo and expose castle controls.
				return Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN &&
						Singleton.CastleManager.IsFullyInitialized();
				
			// Map steps before the battle need the map scene.
			case ETutorialState.WAIT_FOR_SCENE_CHANGE_1:
			case ETutorialState.SELECT_MAP_ENEMY_1:
			case ETutorialState.SELECT_ATTACK_BUTTON_1:
				return Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAP;
				
			// The battle steps need the battle scene, including the wait that OnSceneLoad ends
			// when a scene finishes loading.
			case ETutorialState.WAIT_FOR_SCENE_CHANGE_2:
			case ETutorialState.SELECT_AMMO_1:
			case ETutorialState.PULL_CATAPULT:
			case ETutorialState.DESTROY_ARCHER:
			case ETutorialState.SELECT_QUICK_SHOT_BUTTON:
				return Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_BATTLE;
				
			// After the battle the tutorial waits for the map scene again.
			case ETutorialState.WAIT_FOR_SCENE_CHANGE_3:
			case ETutorialState.DIALOG_BOX_17: 
			case ETutorialState.DIALOG_BOX_18: 
			case ETutorialState.SELECT_MY_CASTLE_BUTTON: 
				return Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAP;
				
			// These steps need the main scene but, unlike the earlier castle steps, do not check
			// whether the castle is fully initialized.
			case ETutorialState.WAIT_FOR_SCENE_CHANGE_4: 
			case ETutorialState.DIALOG_BOX_19: 
			case ETutorialState.DIALOG_BOX_20: 
			case ETutorialState.DIALOG_BOX_22: 
				return Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN;
				
			case ETutorialState.__TUTORIAL_STATE_COUNT:
				return false;
				
			// States not listed pass in any scene. These include TUTORIAL_INIT, TUTORIAL_END, the
			// first-time preparation, the two account checks and every step from the throne
			// upgrade on, apart from DIALOG_BOX_22.
			default:
				return true;
		}
	}
	
	/// <summary>
	/// Callback of the armory popup opened in SELECT_AMMO_OPTION_1. If enough fast projectiles are
	/// already queued it goes straight to the boost step; otherwise the player chooses production
	/// first.
	/// </summary>
	void OnTutorialArmoryOpened()
	{
		if( _projectilesInProduction >= PROJECTILES_TO_PRODUCE )
		{
			SetState( ETutorialState.WAIT_FOR_AMMO_FINISH_1 );
		}
		else
		{
			SetState( ETutorialState.SELECT_AMMO_PRODUCTION_1 );
		}
	}
}
