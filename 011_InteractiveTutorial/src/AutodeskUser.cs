using System;
using AddinNETFramework;

namespace InteractiveTutorial
{
    /// <summary>
    /// Contains information regarding the Autodesk user
    /// </summary>
    internal class AutodeskUser
    {
        internal string UserName { get; set; }

        internal A360LoginManager LoginMgr { get; set; }

        //The auth token we got when we made the request to login.
        internal string AuthToken
        {
            get
            {
                if (LoginMgr != null && LoginMgr.IsLoginValid())
                {
                    return LoginMgr.GetOAuth2AccessToken();
                }
                return String.Empty;
            }
        }

        // The integer value of the Autodesk user environment being used
        internal int Environment { get; set; }

        internal bool IsLoggedIn { get; set; }
    }
}
