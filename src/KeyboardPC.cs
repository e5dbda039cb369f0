/*
 * Edits a text field from the physical keyboard, reading Unity's Input once per frame. EditText
 * takes over a label, saves its text and color, and disables slide gestures. Update then appends
 * filtered characters, deletes with backspace, blinks the cursor, and finishes on Return (keep) or
 * Escape (restore). EndEdit writes the chosen text back and raises the base class finish event,
 * which clears the label's edit mode and re-enables gestures. Only one label is edited at a time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A keyboard implementation for desktop platforms.
/// Reads the text input directly from the physical keyboard.
/// </summary>
public class KeyboardPC : IKeyboard
{
	#region Members
	private bool _bEdit						= false;
    private bool _bBackSpaceWasUsedInThisFrame = false;
    private Color _orginalTextColor;
	
	#endregion
	#region Input Management
	public override void EditText(TextFieldExtension textLabel, bool bShowCurrentText = false, bool bSecurity = false, bool bShowTopBar = false, bool emailKeyboard = false, bool upperCase = false)
	{
        // Calling with a different label while editing commits the current edit first.
        if (_bEdit && textLabel != _editedLabel)
            EndEdit(true);

		if (!_bEdit)
		{
            TextFieldExtension textField = textLabel;

			if (textField != null)
			{
                if (textField.IsEmpty() )
					bShowCurrentText = false;

				_editedLabel	= textLabel;
				_orginalText	= textField.realText; 
                _orginalTextColor = textField.GetColor();

				_editedText		= _orginalText;
                // Secure or hidden fields start from an empty string; Escape still restores
                // _orginalText.
                if (bSecurity || !bShowCurrentText)
					_editedText		= string.Empty;
			
				_bEdit 			= true;
				_bSecurity 		= bSecurity;
				_bUpperCaseOnly	= upperCase;
				// Starting the progress at the blink time means the first Update goes past it,
				// toggles the cursor and redraws at once.
				_fCursorBlinkProgress = _fCursorBlinkTime;

				Singleton.InputHandler.SlideGesture.DisableInput();
			}
			else
			{
			    Debug.LogWarning("F: " + Time.frameCount + " Label Hasn't got extension component" );
			}
		}
	}
	public override void ForceEndEditText()
	{
		if (_bEdit)
			EndEdit(true);
	}
	//The keyboard manages it's own frame based input management.
	public override void Update()
	{
        if (_bEdit)
		{
            // The flag is sampled before this frame's input. A deletion in frame N sets it, and
            // frame N+1 sees it and blocks another deletion before clearing it at its end.
            bool bDeleteWasPressed = _bBackSpaceWasUsedInThisFrame;

			_fCursorBlinkProgress += Singleton.TimeMachine.deltaTimeReal;

            bool bForceBlink = false;
			if (_fCursorBlinkProgress > _fCursorBlinkTime)
            {
				bForceBlink = true;

                _bBlink = ! _bBlink;
				_fCursorBlinkProgress = 0.0f;
			}

			// With no key held, a blink tick falls through to the append branch with an empty
			// input string, which only redraws the label with the toggled cursor.
			if (Input.anyKey || bForceBlink)
			{
                if (Input.anyKeyDown)
                    SoundManager.PlaySFX("fxTutorialLoginText");

				if (Input.GetKey(KeyCode.Return))
				{
					EndEdit(true);
				}
				else if (Input.GetKey(KeyCode.Escape))
				{
					EndEdit(false);
				}
                else if (Input.GetKey(KeyCode.Backspace) || Input.inputString.Equals( "\b" ))
				{
					if (Input.GetKeyDown(KeyCode.Backspace) || Input.inputString.Equals( "\b" ))
					{
						if (_editedText.Length > 0 && !_bBackSpaceWasUsedInThisFrame)
						{
                            _bBackSpaceWasUsedInThisFrame = true;
							_editedText = _editedText.Remove(_editedText.Length - 1, 1);
							
							//The _editedLabel has security or not.
							_editedLabel.SetTextOnLabel(_editedText, false, true, _bBlink, _bSecurity);
						}
					}
				}
                else if (_editedText.Length < _editedLabel.GetMaxChars()) 
                {
					string inputString = Input.inputString;

                    string stFiltered = ValidateString( inputString );

					if (_bUpperCaseOnly)
					{
						stFiltered = stFiltered.ToUpper();
					}

					_editedText += stFiltered;

					_editedLabel.SetColor(Color.red, false);
					_editedLabel.SetTextOnLabel(_editedText, false, true, _bBlink, _bSecurity);
				}
			}
            
            if (bDeleteWasPressed)
                _bBackSpaceWasUsedInThisFrame = false;
		}
	}
    
	#endregion
	#region Helpers
	private void EndEdit(bool bResult)
	{
		string stTextToSet;
		if (bResult)
		{
			stTextToSet = _editedText;
            _editedLabel.SetColor( _editedLabel.baseColor, true );
		}
		else
		{
			stTextToSet = _orginalText;
            _editedLabel.SetColor( _orginalTextColor, true );
		}

        _editedLabel.SetColor( _editedLabel.baseColor, false );
		_editedLabel.SetTextOnLabel(stTextToSet, false, false, false, _bSecurity);

		EditLabelResult editResult;
		editResult.bChanged = bResult;
		editResult.sLabelText = stTextToSet;
		// The base handler clears the label's edit mode and re-enables slide gestures before the
		// label reference is dropped below.
		CallOnEditFinishEvent(editResult);

		_editedLabel = null;
		_bEdit = false;
	}
	/// <summary>
	/// Finds the last position where either of two specific char values occurs with at least one
	/// char after it, and replaces that pair with a single U+FFFD. It then recurses until no such
	/// pair is left.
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
