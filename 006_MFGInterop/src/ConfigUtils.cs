/*
 * Picks the service addresses for the server environment of the current login. The Env property
 * works this out once and caches it, and ResetEnv clears the cache so that the next call looks at
 * the login data again. Each link and path method switches on that cached value. The production
 * address is the default branch, and it also covers any case the staging checks do not match.
 * FDXServiceHost is different: it ignores the environment and uses the MFGIFDXHOST variable or the
 * exchange urn instead.
 */
using System;

namespace MFGInterop
{
    static class ConfigUtils
    {
        enum Environment
        {
            eUnknown,
            eProduction,
            eWip1fqa,
            eStaging
        }

        private static Environment mEnv;
        private static Environment Env 
        { 
            get
            {
                // eUnknown means the value has not been worked out yet, so the getter never
                // returns it. The first call needs MFGInteropAddInServer.Instance.LoginData to be
                // available.
                if (mEnv != Environment.eUnknown)
                {
                    return mEnv;
                }
                if (MFGInteropAddInServer.Instance.LoginData.ServerType == ServerType.StagingServer)
                {
                    // A staging login picks eWip1fqa only when MFGIFQA is set to a non-empty
                    // value; otherwise it picks eStaging.
                    mEnv = !String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("MFGIFQA")) ? Environment.eWip1fqa : Environment.eStaging;
                }
                else
                {
                    // Any server type other than StagingServer is treated as production.
                    mEnv = Environment.eProduction;
                }
                return mEnv;
            }
        }

        public static void ResetEnv()
        {
            // The next read of Env recomputes the value, for example after the user logs in to a
            // different server type.
            mEnv = Environment.eUnknown;
        }

        public static string FusionStreamerLink()
        {
            switch (Env)
            {
                case Environment.eWip1fqa:
                    return "https://artifacts-qa.example/installers/Fusion%20Client%20Downloader.exe";
                case Environment.eStaging:
                    return "https://downloads-test.example/production/installers/Fusion%20Client%20Downloader.exe";
                default:
                    return "https://dl.appstreaming.autodesk.com/production/installers/Fusion%20Client%20Downloader.exe";
            }
        }

        public static string TeamPickerLink()
        {
            switch (Env)
            {
                case Environment.eWip1fqa:
                    return "https://login.qa-staging.example/g/teampicker";
                case Environment.eStaging:
                    return "https://login.staging.example/g/teampicker";
                default:
                    return "https://login.autodesk360.com/g/teampicker";
            }
        }

        //paths to Team Hubs on ACC
        public static string TeamHubDomain()
        {
            switch (Env)
            {
                case Environment.eWip1fqa:
                    return "qa-staging.example";
                case Environment.eStaging:
                    return "staging.example";
                default:
                    return "autodesk360.com";
            }
        }

        //dm service paths
        public static string ForgeDMPath()
        {
            // Only eWip1fqa has this path; callers get null for staging and production.
            if (Env != Environment.eWip1fqa)
            {
                return null;
            }
        
            return "/forge-dm-qa";
        }

        public static string OSSPath()
        {
            return "/oss/v2/";   // prod => developer.api.autodesk.com/oss/v2/
        }
        
        public static string WIPDMPath()
        {
            if (Env != Environment.eWip1fqa)
            {
                return "/wipdata-serv/storage/v3/";       // prod => developer.api.autodesk.com/wipdata-serv/storage/v3/
            }

            return "/wipdata-serv-qa/storage/v3/";
        }
        
        //data exchange import page; update is true when an existing import is edited
        public static string FDXUIPageAddress(bool update)
        {
            return "https://" + TeamHubDomain() + (update ? "/dataexchange/update" : "/dataexchange/import");
        }

        //data exchange service: the host an exchange's urn names, unless MFGIFDXHOST (e.g. http://127.0.0.1:8791) points elsewhere
        public static void FDXServiceHost(Uri exchangeUrn, out string scheme, out string host)
        {
            // The override is read on every call, not cached like Env.
            var setting = System.Environment.GetEnvironmentVariable("MFGIFDXHOST");
            if (String.IsNullOrEmpty(setting))
            {
                scheme = exchangeUrn.Scheme;
                // Host drops any port that the urn carries.
                host = exchangeUrn.Host;
                return;
            }
            // new Uri throws UriFormatException if the setting is not an absolute URI.
            var service = new Uri(setting);
            scheme = service.Scheme;
            // Authority keeps the port, so a setting that names a port sends traffic to that port.
            host = service.Authority;
        }

        //forge DM
        public static string GetServerAddress()
        {
            // eWip1fqa and eStaging share the same staging host here.
            if (Env == Environment.eProduction)
            {
                return "developer.api.autodesk.com";
            }
            return "api-staging.example";
        }
    }

}
