/*
 * Tests of administrator sign-in that drive the site through a Browser: SignIn loads /admin, posts
 * an email and password with btnLogin and hands back the same Browser. Each test then checks which
 * URL it landed on and which menu links the returned HTML holds, covering the setup account, a
 * wrong password, log-out, the error page and a stored user.
 */
using System;
using System.Collections.Generic;
using framework_business;
using framework_library;
using Xunit;

namespace palette.tests
{
    public class AdminSignInTests
    {
        /// <summary>
        /// Loads the sign-in page before clicking btnLogin with txtEmail and txtPassword filled,
        /// then returns the browser for the caller to inspect.
        /// </summary>
        public static Browser SignIn(string email, string password)
        {
            Browser b = new Browser();
            b.Get("/admin");
            b.Click("btnLogin", new Dictionary<string, string> { { "txtEmail", email }, { "txtPassword", password } });
            return b;
        }

        public static Browser SetupAdmin()
        {
            return SignIn("admin@palette.example", "<setup-admin-password>");
        }

        [Fact]
        public void SetupAccountLandsOnTheDashboardWithTheModuleMenu()
        {
            Browser b = SetupAdmin();
            Assert.EndsWith("/Admin.aspx", b.Url);
            Assert.Contains("Dashboard", b.Html);
            Assert.Contains("href=\"Admin_Banners.aspx\"", b.Html);
            Assert.Contains("href=\"Debtors_ICD10.aspx\"", b.Html);
            Assert.Contains("Admin_Setup.aspx", b.Html);
        }

        [Fact]
        public void WrongPasswordShowsTheResultPanelAndStays()
        {
            Browser b = SignIn("admin@palette.example", "wrong");
            // A failed sign-in stays on /admin and shows pnlResult instead of moving to the
            // dashboard.
            Assert.EndsWith("/admin", b.Url);
            Assert.Contains("pnlResult", b.Html);
        }

        [Fact]
        public void DashboardWithoutSignInAndAfterLogOutSendsToSignIn()
        {
            Browser b = new Browser();
            b.Get("/Admin.aspx");
            Assert.EndsWith("/admin", b.Url);

            // A fresh signed-in browser replaces the one above, so log-out is tested from a live
            // session.
            b = SetupAdmin();
            b.PostBack("lnkLogOut");
            Assert.EndsWith("/admin", b.Url);
            b.Get("/Admin.aspx");
            Assert.EndsWith("/admin", b.Url);
        }

        [Fact]
        public void ErrorPageShows()
        {
            Browser b = new Browser();
            b.Get("/error");
            Assert.Equal(200, b.Status);
            Assert.Contains("Something went wrong", b.Html);
        }

        [Fact]
        public void StoredAdministratorSignsInAndSeesOnlyItsModules()
        {
            // A new Guid in the address keeps each run's user from matching a stored one.
            string email = "admin" + Guid.NewGuid().ToString("N") + "@palette.example";
            oUser user = new oUser
            {
                name = "Ann", surname = "Admin", email = email, customerCode = "PALETTE-1", isActive = true, modules = "12",
                userType = (int)pNums.UserType.Administrator, password = new encryption("<encryption-key>").encryptValue("s3cret!"), dateCreated = DateTime.Now
            };
            // The user is stored before signing in; its password holds encryptValue output while
            // SignIn sends the plain text.
            xData.SaveTyped("recId", typeof(oUser), user, "pal_", true);

            Browser b = SignIn(email, "s3cret!");
            Assert.EndsWith("/Admin.aspx", b.Url);
            Assert.Contains("href=\"Admin_Banners.aspx\"", b.Html);
            // With modules set to "12" the menu shows Banners but neither Gallery nor Setup.
            Assert.DoesNotContain("href=\"Admin_Gallery.aspx\"", b.Html);
            Assert.DoesNotContain("Admin_Setup.aspx", b.Html);

            Assert.EndsWith("/admin", SignIn(email, "other").Url);
        }
    }
}
