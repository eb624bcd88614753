// Stand-in for the add-in framework library's sign-in manager. The sign-in service is not
// rebuilt here: no user is ever signed in, so there is no access token.
namespace AddinNETFramework
{
    public partial class A360LoginManager
    {
        public bool IsLoginValid() => false;

        public string GetOAuth2AccessToken() => null;
    }
}
