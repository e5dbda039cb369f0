/*
 * Drives the full-screen loading curtain shown between scenes. ShowCurtain fades it in and fills
 * in a title chosen from the scene pair, a random graphic and a random tip. HideCurtain fades it
 * out, and Start stretches the background sprite to the screen once.
 */
using UnityEngine;

public class Curtain : BaseControlContainer
{
	///////////////////////////////
	//
	// INSPECTOR ELEMENTS
	//
	///////////////////////////////
	
	public GameObject TitleLabel;
	public GameObject LoadingTipLabel;
	public GameObject LoadingGraphic;
	public GameObject BackgroundGraphic;
	
	///////////////////////////////
	//
	// ENUMS
	//
	///////////////////////////////
	
	public enum ELoadingTip
	{
		/// <summary>
		/// ShowCurtain turns each member name into a TextManager key with ToString, so renaming a
		/// member changes the text looked up. __LOADINGTIP_COUNT must stay last because it is the
		/// exclusive upper bound for the random pick.
		/// </summary>
		LOADINGTIP_1,
		LOADINGTIP_2,
		LOADINGTIP_3,
		LOADINGTIP_4,
		LOADINGTIP_5,
		LOADINGTIP_6,
		LOADINGTIP_7,
		LOADINGTIP_8,
		LOADINGTIP_9,
		LOADINGTIP_10,
		LOADINGTIP_11,
		LOADINGTIP_12,
		LOADINGTIP_13,
		LOADINGTIP_14,
		LOADINGTIP_15,
		LOADINGTIP_16,
		LOADINGTIP_17,
		LOADINGTIP_18,
		LOADINGTIP_19,
		LOADINGTIP_20,
		LOADINGTIP_21,
		LOADINGTIP_22,
		LOADINGTIP_23,
		LOADINGTIP_24,
		LOADINGTIP_25,
		LOADINGTIP_26,
		LOADINGTIP_27,
		LOADINGTIP_28,
		LOADINGTIP_29,
		LOADINGTIP_30,
		LOADINGTIP_31,
		LOADINGTIP_32,
		LOADINGTIP_33,
		LOADINGTIP_34,
		LOADINGTIP_35,
		LOADINGTIP_36,
		LOADINGTIP_37,
		LOADINGTIP_38,
		LOADINGTIP_39,
		LOADINGTIP_40,
		LOADINGTIP_41,
		LOADINGTIP_42,
		LOADINGTIP_43,
		LOADINGTIP_44,
		LOADINGTIP_45,
		LOADINGTIP_46,
		LOADINGTIP_47,
		LOADINGTIP_48,
		LOADINGTIP_49,
		
		__LOADINGTIP_COUNT,
	}
	
	protected override void Start()
	{
		base.Start();
		Usefull.Sprite.SetSpriteToFullscreen(BackgroundGraphic.GetComponent<tk2dSprite>(), 1.01f, false);
	}
	
	///////////////////////////////
	//
	// PUBLIC METHODS
	//
	///////////////////////////////

	public void ShowCurtain( ScenesManager.ESceneType previousScene ,ScenesManager.ESceneType newScene, float fadingTime)
	{
		Show(fadingTime);
		
		// Battle and scout scenes get the battle title, going from map to main gets the other
		// title, and every other pair gets the generic loading label.
		if (newScene == ScenesManager.ESceneType.SCENE_BATTLE || newScene == ScenesManager.ESceneType.SCENE_SCOUT) 
		{
			TitleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("SPLASH_TITLE_BATTLE",true,false,false);
		}
		else if (newScene == ScenesManager.ESceneType.SCENE_MAIN && previousScene == ScenesManager.ESceneType.SCENE_MAP) 
		{
			TitleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("SPLASH_TITLE_OTHER",true,false,false);
		} 
		else 
		{
			TitleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("LOADINGLABEL",true,false,false);
		}
		
		// The integer Random.Range excludes its maximum, so this picks 1 or 2, and only
		// loadingGraphic_1 and loadingGraphic_2 are ever loaded.
		int nPickRandomLoadingGraphic = Random.Range( 1, 3 );
		string sLoadingGraphicPath = "Textures/LoadingScreen/loadingGraphic_" + nPickRandomLoadingGraphic;
		LoadingGraphic.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( sLoadingGraphicPath );
		
		// Picks an index from 0 to 48; the upper bound excludes the count member itself.
		int nPickRandomLoadingTip = Random.Range( 0, (int)ELoadingTip.__LOADINGTIP_COUNT );
		string sLoadingTip = Singleton.TextManager.GetText(((ELoadingTip)nPickRandomLoadingTip).ToString());
		// The tip text is already looked up through TextManager, whereas the titles pass a key
		// with true as the second argument.
		LoadingTipLabel.GetComponent<TextFieldExtension>().SetTextOnLabel( sLoadingTip, false, false, false );
	}
	
	public void HideCurtain(float fadingTime)
	{
		Hide(fadingTime);
	}
	
}
