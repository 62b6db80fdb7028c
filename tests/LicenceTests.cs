/*
 * Checks the setup page and the licence-checked pages as the setup administrator. It also calls
 * licenceHandler and the version calls of xData directly, and runs an upgrade script through
 * RunCustomQuery. Every licence call here is refused, so a get-version request must leave both the
 * setup and customer version numbers at 1.0.
 */
using System;
using System.Collections.Generic;
using framework_business;
using Xunit;

namespace palette.tests
{
    /// <summary>the setup page and the licence-checked releases, customers and projects pages (the licence server's stand-in refuses)</summary>
    public class LicenceTests
    {
        [Fact]
        public void AdminSetupShowsTheInstallSavesTheContactsAndGetVersionIsRefused()
        {
            string t = Guid.NewGuid().ToString("N").Substring(0, 8);
            string version = "1.1." + t;
            // A tagged, available release with notes, so it can be picked in ddVersions and its
            // notes shown.
            xData.SaveTyped("recId", typeof(oRelease), new oRelease { versionNo = version, isAvailable = true, ReleaseNotes = "<p>Notes " + t + "</p>", versionDate = DateTime.Now }, "pal_", true);
            // The customer row fills the customer and version fields of the setup page.
            int customer = xData.SaveTyped("recId", typeof(oCustomer), new oCustomer { code = "PALETTE-1", customer = "Palette", isActive = true, versionNo = "1.0" }, "pal_", true);

            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Setup.aspx");
            Assert.Equal("Palette", b.Value("txtCustomer"));
            Assert.Equal("1.0", b.Value("txtVersion"));
            Assert.Contains("value=\"" + version + "\"", b.Html);
            // The setup administrator's page offers no btnCustomers.
            Assert.DoesNotContain("btnCustomers", b.Html);
            b.Click("btnReleaseNotes", new Dictionary<string, string> { { "ddVersions", version } });
            Assert.Contains("<p>Notes " + t + "</p>", b.Html);

            // One save writes the contact name to the setup row with recId 1 and the phone number
            // to the customer row.
            b.Click("btnSave", new Dictionary<string, string> { { "txtName", "Sam " + t }, { "txtTel", "021 " + t } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            Assert.Equal("Sam " + t, Db.Scalar("SELECT name FROM pal_Setup WHERE recId=1"));
            Assert.Equal("021 " + t, Db.Scalar("SELECT tel FROM pal_Customer WHERE recId=@0", customer));

            // Fetching the chosen version is refused, and neither table's version number moves.
            b.Click("btnGetVersion", new Dictionary<string, string> { { "ddVersions", version } });
            Assert.Contains("your licence is not valid", b.Html);
            Assert.Equal("1.0", Db.Scalar("SELECT versionNo FROM pal_Setup WHERE recId=1"));
            Assert.Equal("1.0", Db.Scalar("SELECT versionNo FROM pal_Customer WHERE recId=@0", customer));
            xData.DeleteTyped("recId", customer.ToString(), typeof(oCustomer), "pal_", true);
        }

        [Fact]
        public void ReleasesCustomersAndProjectsSendTheSetupAdminBackToAdmin()
        {
            Browser b = AdminSignInTests.SetupAdmin();
            foreach (string page in new[] { "/Admin_Releases.aspx", "/Admin_Customers.aspx", "/Admin_Projects.aspx" })
            {
                b.Get(page);
                // The test expects the trail to start at the requested page, pass through /admin
                // and end at /Admin.aspx.
                Assert.EndsWith(page, b.Trail[0]);
                Assert.EndsWith("/admin", b.Trail[1]);
                Assert.EndsWith("/Admin.aspx", b.Url);
            }
        }

        [Fact]
        public void TheLicenceServerStandInRefusesEverything()
        {
            // Any key gives an empty customer code, an unsuccessful validation with a message, an
            // empty new licence key, nothing from GetVersion and a failed SaveVersion.
            Assert.Equal("", licenceHandler.GetLicence("any-key").customerCode);
            oLicenceResult result = licenceHandler.ValidateLicence("Palette", "any-key", DateTime.Now, "PALETTE-1");
            Assert.False(result.successful);
            Assert.NotEqual("", result.message);
            Assert.Equal("", licenceHandler.CreateLicence(new oLicence { customerName = "New", customerCode = "NEW-1", licenceDate = DateTime.Now }).licenceKey);
            Assert.Empty(xData.GetVersion("PALETTE-1", "any-key", "1.1", "scripts.zip"));
            Assert.False(xData.SaveVersion(new byte[] { 1 }, "1.1", "files.zip"));
        }

        [Fact]
        public void RunCustomQueryRunsAScriptStatementByStatement()
        {
            string t = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The script holds a line comment, a block comment and a semicolon inside a quoted
            // string. The stored "a;b" shows that statements are split only at semicolons outside
            // quotes.
            string script = "-- an upgrade script\nINSERT INTO pal_Release (versionNo, ReleaseNotes) VALUES ('s1." + t + "', 'a;b');\n"
                + "/* second */ UPDATE pal_Release SET isAvailable = 1 WHERE versionNo = 's1." + t + "';\n";
            Assert.True(xData.RunCustomQuery(script, false));
            Assert.Equal("a;b", Db.Scalar("SELECT ReleaseNotes FROM pal_Release WHERE versionNo=@0 AND isAvailable=1", "s1." + t));
            // A failing statement makes the call return false instead of throwing.
            Assert.False(xData.RunCustomQuery("UPDATE pal_NoSuchTable SET x = 1;", false));
        }
    }
}
