namespace MFGInterop
{
    /// <summary>
    /// Generic interface to return user login data values.
    /// </summary>
    public interface UserData
    {
        string User { get; }
        string Email { get; }
        string Id { get; }
        string OAuth2Token { get; }
        bool IsLoggedIn { get; }
        bool IsSubscriber { get; }
        bool IsEntitled { get; }
        /// <summary>
        /// Says which server the signed-in session belongs to.
        /// </summary>
        ServerType ServerType { get; }

        /// <summary>
        /// Starts sign-in and returns whether it succeeded.
        /// </summary>
        bool Login();
        /// <summary>
        /// Returns a form of the url signed with the user's session, for opening in a browser.
        /// </summary>
        string SignUrlForBrowser(string url);
    }
}
