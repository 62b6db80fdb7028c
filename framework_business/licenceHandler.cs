using System;

namespace framework_business
{
    /// <summary>
    /// the install's licence, as the vendor's licence server answers for it (here its stand-in, stubs/licence-server/, which always refuses)
    /// </summary>
    public static class licenceHandler
    {
        /// <summary>the licence issued under the key; an empty licence (no customerCode) when the server has none</summary>
        public static oLicence GetLicence(string licenceKey)
        {
            return licenceServer.Find(licenceKey) ?? new oLicence();
        }

        /// <summary>whether the server holds a valid licence for the install; not successful, with the server's message, otherwise</summary>
        public static oLicenceResult ValidateLicence(string customer, string licenceKey, DateTime licenceDate, string customerCode)
        {
            return licenceServer.Validate(customer, licenceKey, licenceDate, customerCode)
                ?? new oLicenceResult { successful = false, message = "The licence server gave no answer." };
        }

        /// <summary>asks the server for a new customer's licence; the returned licence has an empty key when none was issued</summary>
        public static oLicence CreateLicence(oLicence licence)
        {
            return licenceServer.Issue(licence)
                ?? new oLicence { customerName = licence.customerName, customerCode = licence.customerCode, licenceDate = licence.licenceDate };
        }
    }
}
