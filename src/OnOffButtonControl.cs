/*
 * Toggle button that keeps a bool state. Setting State and Start both refresh the label with the
 * MAINBTNON or MAINBTNOFF key.
 */
using UnityEngine;

public class OnOffButtonControl : BaseButton {
	public TextFieldExtension buttonLabel;
	private bool _state;
	public Color onColor = Color.green;
	public Color offColor = Color.red;

	public bool State{
		get{
			return _state; 
		  }
		set{
			_state = value;
			UpdateState();
			}
	}
	
	protected override void Start()
	{
		base.Start();
		UpdateState();
	}

	/// <summary>
	/// Flips the backing field directly and refreshes the label.
	/// </summary>
	private void onButtonClickAction(GameObject go){
		_state = !_state;
		UpdateState();
	}

	private void UpdateState(){
		if(_state){
			this.buttonLabel.SetTextOnLabel("MAINBTNON", true, false, false, false);
		}else{
			this.buttonLabel.SetTextOnLabel("MAINBTNOFF", true, false, false, false);
		}
	}
}
