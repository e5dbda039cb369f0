/// <summary>
/// Called once a lazily loaded popup's window has been loaded and shown.
/// </summary>
public delegate void PopupLoaded();
