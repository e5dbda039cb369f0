using System;
using UnityEngine;

/// <summary>
/// A class that routes all InputManager operations to a desired implementatin
/// Provides a compile time parameter to enable easier debug
/// </summary>
public class KeyboardManager
{
    #region Single instance of Keyboard respective to the game platform
    private IKeyboard _keyboardImplementation;
    #endregion

    #region KeyboardManager
    public KeyboardManager()
    {
        // The mobile keyboard is always the one created, on every platform.
        _keyboardImplementation = new KeyboardIOSAndroid();
    }
    #endregion

    #region Input Related Methods

    /// <summary>
    /// Forwards to the defined implementation
    /// </summary>
    public void EditText(TextFieldExtension textLabel, bool bShowCurrentText = false, bool bSecurity = false, bool bShowTopBar = false, bool emailKeyboard = false, bool upperCase = false)
    {
        // Set before forwarding. CallOnEditFinishEvent clears it again, including the immediate
        // call made by the base implementation.
        textLabel.isInEditMode = true;
        _keyboardImplementation.EditText(textLabel, bShowCurrentText, bSecurity, bShowTopBar, emailKeyboard, upperCase);
    }
    public void ForceEndEditText()
    {
        _keyboardImplementation.ForceEndEditText();
    }
    /// <summary>
    /// Forwards to the defined implementation
    /// </summary>
    public void Update()
    {
        _keyboardImplementation.Update();
    }

    public IKeyboard GetImplementation()
    {
        return _keyboardImplementation;
    }
    #endregion
}
