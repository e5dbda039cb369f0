/*
 * Keeps one progress-bar health display above a target. Init creates the bar from progresBarPrefab
 * as a child, sizes it, sets the first values and subscribes to health bar events. Events for this
 * target update the bar, or tear it down when both values are 0. Update moves the display to the
 * target's "HealthBarSlot" child or, without one, to 1.5 units above the target.
 */
using UnityEngine;

/// <summary>
/// This script controls single Health bar that is following object.
/// </summary>
public class HealthBar : MonoBehaviour {

	private GameObject _Target;
	private GameObject _HealthBarSlotInParent;

	public GameObject progresBarPrefab;
	
	private GameObject healthBar;

	#region Core MonoBehaviour implementation
	public void Init(GameObject Parent,float currentHP, float MaxHp)
	{
		_Target = Parent;
		
		// The slot is looked up once here; a slot added to the target later is not noticed.
		if(Parent.transform.FindChild("HealthBarSlot") != null)
		{
			_HealthBarSlotInParent = Parent.transform.FindChild("HealthBarSlot").gameObject;
		}
		
		healthBar = Instantiate(progresBarPrefab) as GameObject;
		healthBar.transform.parent = transform;
		
		if(_HealthBarSlotInParent != null)
		{
			// Bars shown at a slot are drawn larger (0.02) than the fallback bar above the target
			// (0.015).
			healthBar.transform.localScale = new Vector3(0.02f,0.02f,1f);
		}
		else
		{
			healthBar.transform.localScale = new Vector3(0.015f,0.015f,1f);
		}
		
		Usefull.SetLocalPosition(healthBar, new Vector3(0f,0f,0f));
		
		SetHealthBar(currentHP,MaxHp);
		
		Singleton.SiEventManager.RegisterEventHandler<BattleManager.HealthBarEvent>(BattleManager_OnHealthBarEvent);
	}
	
	private void BattleManager_OnHealthBarEvent (BattleManager.HealthBarEvent evt)
	{
		if( _Target != null && _Target == evt.HealthBarTarget ) 
		{
			// Both values being 0 is the removal signal; any other pair is treated as a health
			// update.
			if(evt.currHp == 0 && evt.maxHp == 0)
			{
				HealthBarDie();
			}
			else
			{
				SetHealthBar(evt.currHp,evt.maxHp);
			}
		}
	}

	public void Update()
	{
		// Once the target is gone, the bar stays where it was last placed.
		if( _Target != null)
		{
			if(_HealthBarSlotInParent != null)
			{
				gameObject.transform.position = new Vector3(_HealthBarSlotInParent.transform.position.x,
				                                            _HealthBarSlotInParent.transform.position.y,
				                                            _HealthBarSlotInParent.transform.position.z );
			}
			else
			{
				gameObject.transform.position = new Vector3(_Target.transform.position.x,
				                                            _Target.transform.position.y +1.5f,
				                                            _Target.transform.position.z );
			}
		}
	}
	#endregion

	#region Internal methods
	private void SetHealthBar(float currentHP,float MaxHp)
	{	
		// Zero or negative HP leaves the bar as it was.
		if(currentHP > 0)
		{
			healthBar.GetComponent<ProgressBarControl>().SetFilling((float)currentHP, (float)MaxHp);
			healthBar.GetComponent<ProgressBarControl>().ProgressLabel.SetTextOnLabel( string.Empty,
			                                                                    true,
			                                                                    false,
			                                                                    false,
			                                                                    false );

			transform.rotation = Quaternion.identity;
			Color newColor = new Color();
			newColor.a = 1f;
			newColor.b = 0f;
			// The colour runs from red at no health to green at full health. At 25 of 100 HP the
			// ratio is 0.25, giving red 0.75 and green 0.25.
			newColor.r = Mathf.Lerp(1f,0f,(float)currentHP/(float)MaxHp);
			newColor.g = Mathf.Lerp(0f,1f,(float)currentHP/(float)MaxHp);
			
			healthBar.GetComponent<ProgressBarControl>().ProgressSprite.GetComponent<BaseGraphicControl>().SetColor(newColor, true, true, true);
		}
	}

	public GameObject GetTarget()
	{
		return _Target;
	}
	#endregion

	#region External methods
	public void HealthBarDie()
	{
		// Unsubscribing first keeps later events from reaching this destroyed bar.
		Singleton.SiEventManager.UnregisterEventHandler<BattleManager.HealthBarEvent>(BattleManager_OnHealthBarEvent);
		
		Destroy(healthBar);
		Destroy(this.gameObject);
	}
	#endregion
}
