using UnityEngine;

/// <summary>
/// Reaches the device's services through Implementation. The mail composer is a device service:
/// here it logs the composed mail instead of opening a mail app.
/// </summary>
public class ExternalUtillsManager : BaseSingletonObject
{
    public interface IExternalUtills
    {
        void showMailComposer(DataManager.EmailDescription email);
    }

    /// <summary>
    /// The device services of this build: each call logs what the device would be asked to do.
    /// </summary>
    private class LoggedExternalUtills : IExternalUtills
    {
        public void showMailComposer(DataManager.EmailDescription email)
        {
            Debug.Log("Mail composer: to " + email.recipient + ", subject \"" + email.subject + "\"" + (email.isHTML ? " (HTML)" : string.Empty) + "\n" + email.body);
        }
    }

    private IExternalUtills _implementation = new LoggedExternalUtills();

    public IExternalUtills Implementation
    {
        get { return _implementation; }
    }
}
