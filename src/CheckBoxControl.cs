/*
 * A button that shows one of two tick GameObjects, each needing a BaseControl, according to a
 * boolean State; setting State and Start both refresh which one is active.
 */
using UnityEngine;

public class CheckBoxControl : BaseButton {
	
	public GameObject withTickSprite;
	public GameObject withoutTickSprite;
	
	private bool _state;	
	public bool State
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
			UpdateState();
		}
	}
	
	public CheckBoxControl()
	{
	}	
	
	
	protected override void Start()
	{
		base.Start();

		UpdateState();
	}
	
	private void onButtonClickAction (GameObject go) {
		_state = !_state;
		UpdateState();
	}
	
	
	private void UpdateState() 
	{			
		// Exactly one of the two sprites is activated.
		if(_state)
		{
			withTickSprite.GetComponent<BaseControl>().Activate(true);
			withoutTickSprite.GetComponent<BaseControl>().Activate(false);
		}
		else
		{
			withTickSprite.GetComponent<BaseControl>().Activate(false);
			withoutTickSprite.GetComponent<BaseControl>().Activate(true);
		}
	}
}
