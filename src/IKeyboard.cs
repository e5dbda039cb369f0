using UnityEngine;

//Category Keyboard
//The IKeyboard class is the basic class for keyboard handlling.
//It implements the mechanism of text-modification regardless of the current OS implementation.
/// <summary>
/// An abstract class that can be implemneted and used differently on each OS
/// Provides a defined set of functionaliy that is set using OOP
/// </summary>
public class IKeyboard
{
	#region Triggered Events
	public delegate void OnEditFinished(EditLabelResult editResult);
	/// <summary>
	/// The empty default delegate lets OnEditComplete be raised with no subscribers and no null
	/// check.
	/// </summary>
	public event OnEditFinished OnEditComplete = delegate
	{
	};
	#endregion
	#region EditLabelResult
	public struct EditLabelResult
	{
		public bool bChanged;
		public string sLabelText;
	}
	#endregion
	#region Members
	
	protected TextFieldExtension _editedLabel	= null;
	protected float _fCursorBlinkTime			= 0.5f;
	protected string _orginalText 				= string.Empty;
	protected string _editedText 				= string.Empty;
	protected bool _bSecurity					= false;
	protected bool _bUpperCaseOnly				= false;
	protected bool _bBlink						= false;
	protected float _fCursorBlinkProgress		= 0;
	#endregion
	#region Input Management
	/// <summary>
	/// The base version opens no editor. It reports an unchanged, empty result at once, so callers
	/// waiting on the event always get an answer.
	/// </summary>
	public virtual void EditText(TextFieldExtension textLabel, bool bShowCurrentText = false, bool bSecurity = false, bool bShowTopBar = false, bool emailKeyboard = false, bool upperCase = false)
	{
		//Froce call end-edit just because the EditLabelResult requires so (called from outside as well).
		EditLabelResult editLabelResult;
		editLabelResult.bChanged = false;
		editLabelResult.sLabelText = string.Empty;
		CallOnEditFinishEvent(editLabelResult);
	}
	public virtual void ForceEndEditText()
	{
	}	
	//The keyboard manages it's own frame based input management.
	public virtual void Update()
	{
	}
	/// <summary>
	/// Every finished edit goes through here: listeners are notified, edit mode is cleared and
	/// slide input is enabled again.
	/// </summary>
	protected void CallOnEditFinishEvent(EditLabelResult editResult)
	{
		OnEditComplete(editResult);

		if (_editedLabel != null)
			_editedLabel.isInEditMode = false;

		Singleton.InputHandler.SlideGesture.EnableInput();
	}
	#endregion
}
