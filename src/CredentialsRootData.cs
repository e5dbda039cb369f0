using System.Xml.Serialization;

namespace DataStructures
{
    /// <summary>
    /// The credentials file (Profile/credentials.xml): the cloud account and the Facebook account, each
    /// always present. A new instance is of the current file version, so it is not re-saved on load.
    /// </summary>
    [XmlRoot(ElementName = "credentials", Namespace = "")]
    public class CredentialsRootData
    {
        [XmlAttribute("version")]
        public float Version = 1.0f;

        [XmlElement("cloudCredentials")]
        public CloudCredentialsData CloudCredentials = new CloudCredentialsData();

        [XmlElement("facebookCredentials")]
        public FacebookCredentialsData FacebookCredentials = new FacebookCredentialsData();
    }
}
