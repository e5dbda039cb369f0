namespace DataStructures
{
    /// <summary>
    /// The Facebook account; useFacebook is set while the player signs in with it.
    /// </summary>
    public class FacebookCredentialsData
    {
        public string id = string.Empty;
        public string name = string.Empty;
        public string promoCode = string.Empty;
        public bool useFacebook;
        public bool firstTimeLogAsFacebookUser;
    }
}
