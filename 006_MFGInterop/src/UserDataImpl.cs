namespace MFGInterop
{
    /// <summary>
    /// The signed-in user as the host's sign-in reports it. The host's sign-in service is not
    /// rebuilt here: this stand-in answers as for a user who is not signed in, and signing in
    /// fails.
    /// </summary>
    internal sealed class UserDataImpl : UserData
    {
        public string User => string.Empty;
        public string Email => string.Empty;
        public string Id => string.Empty;
        public string OAuth2Token => string.Empty;
        public bool IsLoggedIn => false;
        public bool IsSubscriber => false;
        public bool IsEntitled => false;
        public ServerType ServerType => ServerType.ProductionServer;

        public bool Login() => IsLoggedIn;

        public string SignUrlForBrowser(string url) => url;
    }
}
