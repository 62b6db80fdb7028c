/*
 * STAND-IN for the vendor's licence and update server (the maker's remote service that issues and checks licence
 * keys and serves and stores the release zips). That server is not here, so this stand-in is compiled into the site
 * in its place and ALWAYS REFUSES: it finds no licence, validates none, issues none, serves no version and stores none.
 * No key, setting, seed row or date changes its answers. licenceHandler and xData.GetVersion/SaveVersion call it.
 */
using System;

namespace framework_business
{
    internal static class licenceServer
    {
        public const string Refusal = "The licence server refused the request: no valid licence was found for this install.";

        /// <summary>the licence issued under a key: none</summary>
        public static oLicence Find(string licenceKey)
        {
            return null;
        }

        /// <summary>checks an install's licence: always refused</summary>
        public static oLicenceResult Validate(string customer, string licenceKey, DateTime licenceDate, string customerCode)
        {
            return new oLicenceResult { successful = false, message = Refusal };
        }

        /// <summary>issues a licence for a new customer: none issued</summary>
        public static oLicence Issue(oLicence request)
        {
            return null;
        }

        /// <summary>a release file for a licensed install: none served</summary>
        public static byte[] Download(string customerCode, string licenceKey, string versionNo, string fileName)
        {
            return null;
        }

        /// <summary>stores a release file on the server: none stored</summary>
        public static bool Upload(byte[] fileData, string versionNo, string fileName)
        {
            return false;
        }
    }
}
