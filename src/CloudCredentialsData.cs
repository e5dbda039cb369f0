namespace DataStructures
{
    /// <summary>
    /// The game server account: id, user name, e-mail, password, and whether the player secured it with
    /// e-mail and password.
    /// </summary>
    public class CloudCredentialsData
    {
        public string id = string.Empty;
        public string name = string.Empty;
        public string email = string.Empty;
        public string pass = string.Empty;
        public string promoCode = string.Empty;
        public bool isSecured;
    }
}
