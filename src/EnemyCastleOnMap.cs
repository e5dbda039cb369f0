/*
 * Map sprite for a boss castle hidden under clouds. Its click handler asks the story manager to
 * react to the hidden castle. CloudBought detaches that handler before uncovering the boss cloud.
 */
using UnityEngine;

public class EnemyCastleOnMap : BaseGraphicControl
{
	#region Core MonoBehaviour implementation
	protected override void Start()
	{
		base.Start();
		GetComponent<GUIWidgetInput>().onClick += OnControlButtonClick;
	}
	protected override void OnDestroy()
	{
		if ( GetComponent<GUIWidgetInput>() != null ) {
			GetComponent<GUIWidgetInput>().onClick -= OnControlButtonClick;
		}

		base.OnDestroy();
	}
	#endregion

	#region External methods

	public void InitEnemyCastleOverCloudsOnMapSlot( GameObject slot, int bossLevel )
	{
		// The level is padded to two digits, so level 3 gives "boss_Castle_03_tower".
		string tex = "boss_Castle_" + string.Format( "{0:00}", bossLevel ) + "_tower";

		Usefull.Sprite.ChangeSprite( gameObject, tex, string.Empty );
	}
	protected void OnControlButtonClick(GameObject go) {
		switch (go.name) {
			// Only a click reported for an object named "poking" does anything.
			case "poking":
				Singleton.StoryManager.ClickBossHiddenCastle();
				break;
			default:
				break;
		}
	}

	public void CloudBought()
	{
		// After this, clicks on the castle no longer reach the story manager. The later removal in
		// OnDestroy is harmless for a handler that is already gone.
		GetComponent< GUIWidgetInput >().onClick -= OnControlButtonClick;

		Singleton.StoryManager.UncoverBossCloud();
	}
	#endregion
}
