// Stand-in for the add-in framework library's sign-in manager. The sign-in service is not
// rebuilt here: no user is signed in, so there is no access token. Only a test signs one in,
// through its own call to SignIn; no start, setting or file does.
namespace AddinNETFramework
{
    public partial class A360LoginManager
    {
        private string accessToken;

        public bool IsLoginValid() => accessToken != null;

        public string GetOAuth2AccessToken() => accessToken;

        /// <summary>For tests: signs in a user who holds this access token.</summary>
        public void SignIn(string accessToken) => this.accessToken = accessToken;
    }
}
