/*
 * Drives the admin sign-in page through the Browser helper and checks where each attempt ends up.
 * SignIn loads /admin and posts an email and password through btnLogin, and every test builds on
 * it or on SetupAdmin. The tests cover the setup account's dashboard menu, a wrong password, pages
 * reached with no session or after log-out, the error page, and a stored administrator whose
 * modules value limits both its menu and its postbacks. The last test changes pal_User and
 * pal_Module rows directly through Db.Scalar and turns each module back on in a finally block.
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
        /// Returns the browser wherever the login click left it, so callers tell success by the
        /// URL: /Admin.aspx when signed in, /admin when refused.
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
            // The setup account's menu includes Admin_Setup.aspx and the debtor pages, as the
            // first test checks.
            return SignIn("admin@palette.example", "<setup-admin-password>");
        }

        [Fact]
        public void SetupAccountLandsOnTheDashboardWithTheModuleMenu()
        {
            Browser b = SetupAdmin();
            // Because SignIn returns on failure too, this URL check is what shows the sign-in
            // succeeded.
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
            // A refused sign-in stays on /admin and renders the result panel instead of
            // redirecting.
            Assert.EndsWith("/admin", b.Url);
            Assert.Contains("pnlResult", b.Html);
        }

        [Fact]
        public void DashboardWithoutSignInAndAfterLogOutSendsToSignIn()
        {
            Browser b = new Browser();
            b.Get("/Admin.aspx");
            Assert.EndsWith("/admin", b.Url);

            // the redirect ends the request: the page is not sent with it
            foreach (string page in new[] { "/Admin_Canvas.aspx", "/Admin_Customers.aspx", "/Admin_Users.aspx" })
            {
                // AllowAutoRedirect is off so the body of the redirect response itself is read;
                // the Browser helper follows redirects and would show the sign-in page instead.
                System.Net.HttpWebRequest get = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Browser.Site + page);
                get.AllowAutoRedirect = false;
                using (System.Net.HttpWebResponse answer = (System.Net.HttpWebResponse)get.GetResponse())
                using (System.IO.StreamReader body = new System.IO.StreamReader(answer.GetResponseStream()))
                    Assert.DoesNotContain("<form", body.ReadToEnd());
            }

            b = SetupAdmin();
            // After log-out a fresh request for the dashboard is sent back to /admin, like a visit
            // with no sign-in.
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
            // A Guid in the address gives each run a new account, so reruns never find an earlier
            // user with the same email.
            string email = "admin" + Guid.NewGuid().ToString("N") + "@palette.example";
            // modules "12" grants a single module: the test expects the Banners link and not
            // Gallery or Setup. The password is stored as the encryption class produces it, and
            // sign-in with the plain "s3cret!" is expected to succeed against that value.
            oUser user = new oUser
            {
                name = "Ann", surname = "Admin", email = email, customerCode = "PALETTE-1", isActive = true, modules = "12",
                userType = (int)pNums.UserType.Administrator, password = new encryption("<encryption-key>").encryptValue("s3cret!"), dateCreated = DateTime.Now
            };
            xData.SaveTyped("recId", typeof(oUser), user, "pal_", true);

            Browser b = SignIn(email, "s3cret!");
            Assert.EndsWith("/Admin.aspx", b.Url);
            Assert.Contains("href=\"Admin_Banners.aspx\"", b.Html);
            Assert.DoesNotContain("href=\"Admin_Gallery.aspx\"", b.Html);
            Assert.DoesNotContain("Admin_Setup.aspx", b.Html);

            // The right email with the wrong password is still refused.
            Assert.EndsWith("/admin", SignIn(email, "other").Url);

            // a page whose module is withdrawn while it is open takes no more postbacks
            foreach (string[] page in new[] { new[] { "13", "Admin_Gallery.aspx", "btnNewGallery" }, new[] { "15", "Admin_ProductBrands.aspx", "btnNewBrand" },
                new[] { "16", "Admin_ProductCategories.aspx", "btnNewCategory" }, new[] { "4", "Admin_Products.aspx", "btnNewProduct" } })
            {
                // Each round grants only that page's module, signs in again so the new grant
                // applies, opens the page, then switches the module off before posting the page's
                // button.
                Db.Scalar("UPDATE pal_User SET modules=@0 WHERE email=@1", page[0], email);
                b = SignIn(email, "s3cret!");
                b.Get("/" + page[1]);
                Assert.EndsWith("/" + page[1], b.Url);
                Db.Scalar("UPDATE pal_Module SET isActive=0 WHERE recId=@0", page[0]);
                // The finally turns the module back on even if the postback throws, so a failed
                // round does not leave it off for the next rounds and tests.
                try { b.PostBack(page[2]); }
                finally { Db.Scalar("UPDATE pal_Module SET isActive=1 WHERE recId=@0", page[0]); }
                // With its module off, the page answers the postback by sending the user to the
                // dashboard.
                Assert.EndsWith("/Admin.aspx", b.Url);
            }
        }
    }
}
