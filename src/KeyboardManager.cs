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
        // The build's platform picks the keyboard: the physical one in the editor and desktop
        // builds, the native touch keyboard on the devices.
#if UNITY_EDITOR || UNITY_STANDALONE
        _keyboardImplementation = new KeyboardPC();
#else
        _keyboardImplementation = new KeyboardIOSAndroid();
#endif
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
