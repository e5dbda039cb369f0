using System.Xml.Serialization;

namespace DataStructures
{
    /// <summary>
    /// The old credentials file, before versions: one account, either Facebook or cloud. Read only to
    /// convert it to CredentialsRootData; its root element differs, so the current reader rejects it.
    /// </summary>
    [XmlRoot(ElementName = "credentialsData", Namespace = "")]
    public class CredentialsDataRoot_Unversioned
    {
        public class CredentialsData
        {
            public string id = string.Empty;
            public string name = string.Empty;
            public string email = string.Empty;
            public string pass = string.Empty;
            public bool useFacebook;
            public bool firstTimeLogAsFacebookUser;
        }

        [XmlElement("credentials")]
        public CredentialsData Credentials = new CredentialsData();
    }
}
