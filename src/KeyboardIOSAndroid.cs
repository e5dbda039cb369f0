using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An implementation of the native Unity text field.
/// Uses the deprecated TouchScreenKeyboard (used two handle iOS and Android keyboards) that offers limited functionality
/// No Copy/Paste support because the native keyboards don't support path/paste operations
/// </summary>
public class KeyboardIOSAndroid : IKeyboard
{
	#region Members
	private bool _bEmail = false;
	private TouchScreenKeyboard _touchKeyboard = null;
	//In order to let the user differentiate between the Edit on/off we'll block the input screen.
	//In such case, the clicking outside the textField will result in closing the keyboard but not with a selection of any sort of item in the game.
	private GameObject _keyboardMask = null;
	#endregion
	#region Input Management
	public override void EditText(TextFieldExtension textLabel, bool bShowCurrentText = false, bool bSecurity = false, bool bShowTopBar = false, bool emailKeyboard = false, bool upperCase = false)
	{
		// Switching to a different label first commits the edit in progress, so the previous label
		// keeps its typed text.
		if (_touchKeyboard != null && textLabel != _editedLabel)
			EndEdit(true);

		// Does nothing while a keyboard is already open for the same label.
		if (_touchKeyboard == null && textLabel != null)
		{
			// An empty label never pre-fills the keyboard, whatever the caller asked.
			if (textLabel.IsEmpty())
				bShowCurrentText = false;

			_editedLabel = textLabel;
			_orginalText = textLabel.realText;

			// Secure fields and hidden text start from an empty string; cancelling restores the
			// original text.
			_editedText = _orginalText;
			if (bSecurity || !bShowCurrentText)
				_editedText = string.Empty;
			_bSecurity = bSecurity;
			_bEmail = emailKeyboard;
			_bUpperCaseOnly = upperCase;

			// This is a static setting, so it affects every keyboard opened after this call.
			TouchScreenKeyboard.hideInput = !bShowTopBar;
			TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default;

			if (_bEmail)
				keyboardType = TouchScreenKeyboardType.EmailAddress;

			// The mask catches taps outside the field, so a tap closes the keyboard without
			// selecting anything behind it.
			_keyboardMask = Object.Instantiate(Resources.Load("Prefabs/GUI/Popups/_keyboardMask")) as GameObject;

            // Without a valid popup root, the mask stays at the scene root.
            if (Singleton.IsValid && Singleton.GuiManager.Popups != null)
            {
                _keyboardMask.transform.parent = Singleton.GuiManager.Popups.transform;
            }
			_keyboardMask.transform.localScale = Vector3.one;
			_keyboardMask.GetComponent<BaseControl>().InitControl(false);
			_keyboardMask.GetComponent<BaseControl>().Activate(true);
			
			DebugUtils.Log("Open Keyboard");
			_touchKeyboard 	= TouchScreenKeyboard.Open(_editedText, keyboardType, false, false, _bSecurity, false, _editedText);
			// Slide gestures stay disabled until CallOnEditFinishEvent enables them again.
			Singleton.InputHandler.SlideGesture.DisableInput();
		}
	}
	public override void ForceEndEditText()
	{
		if (_touchKeyboard != null)
		{
			// The native keyboard is closed before EndEdit clears the reference.
			_touchKeyboard.active = false;
			DebugUtils.Log("Close Keyboard (Force End Edit)");			
			EndEdit(true);
		}
	}
	public override void Update()
	{
		if (_touchKeyboard != null)
		{
			if (_touchKeyboard.active)
			{
				// Real time is used, so the cursor keeps blinking even when game time is paused or
				// scaled.
				_fCursorBlinkProgress += Singleton.TimeMachine.deltaTimeReal;

				bool bForceUpdate = false;
				if (_fCursorBlinkProgress > _fCursorBlinkTime)
				{
					bForceUpdate = true;

					_bBlink = !_bBlink;
					_fCursorBlinkProgress = 0.0f;
				}

				// Overlong input is rolled back to the last accepted text instead of being
				// truncated.
				if (_touchKeyboard.text.Length > _editedLabel.GetMaxChars())
				{
					_touchKeyboard.text = _editedText;
				}
				else
				{
					string stInWithoutInvalid = ValidateString(_touchKeyboard.text);
					
					if (_bUpperCaseOnly)
						stInWithoutInvalid = stInWithoutInvalid.ToUpper();

					// The blink tick forces a redraw even when the text has not changed.
					if (bForceUpdate || !_editedText.Equals(stInWithoutInvalid))
					{
						// The typing sound plays only for real changes, not for blink redraws.
						if (!_editedText.Equals(stInWithoutInvalid))
							SoundManager.PlaySFX("fxTutorialLoginText");

						_editedText = stInWithoutInvalid;

						//The _editedLabel has security or not.
						_editedLabel.SetTextOnLabel(_editedText, false, true, bForceUpdate, _bSecurity);
					}
				}
			}
			else if (!_touchKeyboard.wasCanceled)
			{
				//Keyboard deactivated, but it wasn't canceled.
				DebugUtils.Log("Close Keyboard (Keyboard Deactivated)");
				EndEdit(true);
			}

			// The null check is needed because the branch above may already have ended the edit
			// this frame.
			if (_touchKeyboard != null && _touchKeyboard.wasCanceled)
			{
				DebugUtils.Log("Close Keyboard (Canceled)");
				EndEdit(false);
			}
		}
	}
	#endregion
	#region Helpers

	/// <summary>
	/// bResult true commits the edited text and false restores the original. The label, the
	/// keyboard and the mask are all released afterwards.
	/// </summary>
	private void EndEdit(bool bResult)
	{
		DebugUtils.Log("Keyboard End Edit: Result = " + bResult);

		string stTextToSet;
		if (bResult)
		{
			stTextToSet = _editedText;
		}
		else
		{
			stTextToSet = _orginalText;
		}

		_editedLabel.SetColor(_editedLabel.baseColor, true);
		_editedLabel.SetTextOnLabel(stTextToSet, false, false, false, _bSecurity);
		IKeyboard.EditLabelResult editResult;
		editResult.bChanged = bResult;
		editResult.sLabelText = stTextToSet;
		// Listeners run before _editedLabel is cleared, so CallOnEditFinishEvent can still reset
		// its edit mode.
		CallOnEditFinishEvent(editResult);

		_editedLabel = null;
		_touchKeyboard = null;
		
		if (_keyboardMask != null)
			Object.Destroy(_keyboardMask);
	}
	/// <summary>
	/// Finds the last occurrence of either code unit and, when at least one character follows it,
	/// replaces the pair with U+FFFD. It then recurses until no such pair is left.
	/// </summary>
	private string ValidateString(string stIn)
	{
		int iInvalidStart = -1;
		for (int i = 0; i != stIn.Length; ++i)
		{
			if (stIn[i] == 55356 || stIn[i] == 55357)
				iInvalidStart = i;
		}
		if (iInvalidStart != -1 && stIn.Length - iInvalidStart >= 2)
		{

			stIn = stIn.Remove(iInvalidStart, 2);
			stIn = stIn.Insert(iInvalidStart, "\uFFFD");
			stIn = ValidateString(stIn);
		}

		return stIn;
	}
	#endregion
}
