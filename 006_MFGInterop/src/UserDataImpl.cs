namespace MFGInterop
{
    /// <summary>
    /// The signed-in user as the host's sign-in reports it. The host's sign-in service is not
    /// rebuilt here: this stand-in answers as for a user who is not signed in, and signing in
    /// fails. Only a test signs the user in, through its own call (the host's sign-in is one for
    /// the whole process).
    /// </summary>
    internal sealed class UserDataImpl : UserData
    {
        private static bool signedIn;

        public string User => signedIn ? System.Environment.UserName : string.Empty;
        public string Email => string.Empty;
        public string Id => User;
        public string OAuth2Token => signedIn ? "token of " + User : string.Empty;
        public bool IsLoggedIn => signedIn;
        public bool IsSubscriber => false;
        public bool IsEntitled => false;
        public ServerType ServerType => ServerType.ProductionServer;

        public bool Login() => IsLoggedIn;

        public string SignUrlForBrowser(string url) => url;

        /// <summary>Signs the user in or out; called by a test only.</summary>
        internal static void SetSignedIn(bool value) => signedIn = value;
    }
}
