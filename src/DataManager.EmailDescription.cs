/*
 * Plain data holder for one outgoing email: recipient, subject and body, with isHTML false unless
 * the caller passes true.
 */
using UnityEngine;

public partial class DataManager
{
    #region Email Description
    public class EmailDescription
    {
        public string recipient;
        public string subject;
        public string body;
        public bool isHTML;

        public EmailDescription(string recipient, string subject, string body, bool isHTML = false)
        {
            this.recipient = recipient;
            this.subject = subject;
            this.body = body;
            this.isHTML = isHTML;
        }
    }
    #endregion
}
