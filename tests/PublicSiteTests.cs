/*
 * Runs the public site as an anonymous visitor and as a registered patient. It covers the home
 * page content, slider and featured products, registration, sign-in, updating one's details,
 * password reset by mailed link, subscription and the contact form. Register and LogIn each start
 * a fresh Browser on the home page, so each call is a separate session. Results are confirmed
 * through the browser's Trail and Url, the stored rows, and the messages Mail.To finds. Each
 * address comes from NewEmail, so registrations from earlier runs do not clash.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using framework_business;
using framework_library;
using Xunit;

namespace palette.tests
{
    public class PublicSiteTests
    {
        /// <summary>
        /// Builds an address from "p", ten hex characters of a Guid and the test domain.
        /// </summary>
        private static string NewEmail() { return "p" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@palette.example"; }

        private static Browser Register(string email, string password)
        {
            Browser b = new Browser();
            b.Get("/home");
            Dictionary<string, string> form = new Dictionary<string, string> { { "txbRegName", "Pat" }, { "txbRegLastName", "Ient" }, { "txbRegEmail", email }, { "txbRegPassword", password }, { "chkRegTerms", "on" } };
            // Ticking chkRegTerms posts back before the register click, with the same form data
            // both times.
            b.PostBack("chkRegTerms", "", form);
            b.Click("btnRegister", form);
            return b;
        }

        private static Browser LogIn(string email, string password)
        {
            Browser b = new Browser();
            b.Get("/home");
            b.Click("btnLogin", new Dictionary<string, string> { { "txbLoginEmail", email }, { "txbLoginPassword", password } });
            return b;
        }

        [Fact]
        public void HomeShowsSliderContentFeaturedProductsAndTerms()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Two active slider banners are saved. This one runs from yesterday to tomorrow; the
            // next ended two days ago and must not be shown.
            xData.SaveTyped("recId", typeof(oBanner), new oBanner { bannerTypeId = 1, title = "Banner " + tag, fileName = tag + ".jpg", isActive = true, startDate = DateTime.Today.AddDays(-1), endDate = DateTime.Today.AddDays(1) });
            xData.SaveTyped("recId", typeof(oBanner), new oBanner { bannerTypeId = 1, title = "Old " + tag, fileName = "old" + tag + ".jpg", isActive = true, startDate = DateTime.Today.AddDays(-9), endDate = DateTime.Today.AddDays(-2) });
            // {WebAddress} in the content must be replaced by the site's address when the page
            // renders, as the assertion below expects.
            xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Home " + tag, contentHTML = "<p>Welcome " + tag + " at {WebAddress}</p>", isActive = true });
            xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Terms " + tag, contentHTML = "Terms text " + tag, isActive = true });
            int cat = xData.SaveTyped("recId", typeof(oProductCategory), new oProductCategory { name = "Braces" + tag, isActive = true });
            xData.SaveTyped("recId", typeof(oProduct), new oProduct { name = "Knee" + tag, display = "Knee brace " + tag, catId = cat, isActive = true, isFeatured = true });

            Browser b = new Browser();
            b.Get("/");
            Assert.Contains("/upload/banner/Slider/" + tag + ".jpg", b.Html);
            Assert.DoesNotContain("old" + tag, b.Html);
            Assert.Contains("Welcome " + tag + " at http://127.0.0.1:8080", b.Html);
            Assert.Contains("Terms text " + tag, b.Html);
            Assert.Contains(">Palette</", b.Html);
            Assert.Contains("Knee brace " + tag, b.Html);

            // The page writes postback links with HTML-encoded quotes, so the regex captures the
            // control name ending in lnkViewProduct from the anchor whose text is this product.
            string link = Regex.Match(b.Html, "__doPostBack\\(&#39;([^&]*lnkViewProduct)&#39;[^>]*>Knee brace " + tag).Groups[1].Value;
            b.PostBack(link);
            // The product page is addressed by the product name in lower case, e.g. Knee plus
            // ab12cd34 gives /product/kneeab12cd34.
            Assert.EndsWith("/product/knee" + tag, b.Url);
        }

        [Fact]
        public void RegisterSavesAPatientSendsTheMailAndRefusesTheSameEmail()
        {
            string email = NewEmail();
            Browser b = Register(email, "pw-one");
            Assert.Contains(Browser.Site + "/pages/patient~info", b.Trail);
            oUser user = (oUser)xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "email", email, "", "pal_", true)[0];
            Assert.Equal((int)pNums.UserType.Patient, user.userType);
            // The password must be stored encrypted and decrypt back to what was typed.
            Assert.Equal("pw-one", new encryption("<encryption-key>").decryptData(user.password));
            Assert.NotNull(Mail.To(email, "User registration"));

            b = Register(email, "pw-two");
            Assert.Contains("A user already exists with this email address", b.Html);
        }

        [Fact]
        public void LogInRefusesAWrongPasswordAndThenUpdatesMyDetails()
        {
            string email = NewEmail();
            Register(email, "pw-one");
            Assert.Contains("Email or password is incorrect...", LogIn(email, "wrong").Html);

            Browser b = LogIn(email, "pw-one");
            Assert.Contains(Browser.Site + "/pages/patient~info", b.Trail);
            b.Get("/home");
            Assert.Contains("Update My Details", b.Html);
            // While signed in, the home page shows Update My Details, and the register button
            // saves changes to the signed-in user. The password field is sent again with the new
            // name.
            b.Click("btnRegister", new Dictionary<string, string> { { "txbRegName", "Patricia" }, { "txbRegPassword", "pw-one" } });
            Assert.Equal("Patricia", Db.Scalar("SELECT name FROM pal_User WHERE email=@0", email));

            // a practitioner's update keeps the practitioner; a deactivated user is refused
            Db.Scalar("UPDATE pal_User SET userType=@0 WHERE email=@1", (int)pNums.UserType.Practitioner, email);
            LogIn(email, "pw-one").Click("btnRegister", new Dictionary<string, string> { { "txbRegName", "Pat" }, { "txbRegPassword", "pw-one" } });
            Assert.Equal("Pat/2", Db.Scalar("SELECT CONCAT(name, '/', userType) FROM pal_User WHERE email=@0", email));
            // An inactive user must get the same message as a wrong password.
            Db.Scalar("UPDATE pal_User SET isActive=0 WHERE email=@0", email);
            Assert.Contains("Email or password is incorrect...", LogIn(email, "pw-one").Html);
        }

        [Fact]
        public void ForgottenPasswordMailsALinkThatSetsANewPassword()
        {
            string email = NewEmail();
            Register(email, "pw-old");
            Browser b = new Browser();
            b.Get("/home");
            b.PostBack("lnkForgot");
            b.Click("btnReset", new Dictionary<string, string> { { "txbResetEmail", email } });
            Assert.Contains("Success, we have sent you further instructions.", b.Html);

            // The reset link is cut from the mail body at the first quote or white space.
            string link = Regex.Match(Mail.To(email, "/reset?q="), "http://127.0.0.1:8080/reset\\?q=[^\"\\s]+").Value;
            b = new Browser();
            b.Get(link);
            Assert.Contains("Choose a new password", b.Html);
            b.Click("btnReset", new Dictionary<string, string> { { "txbResetPassword", "pw-new" }, { "txbResetConfirmPassword", "pw-new" } });
            Assert.EndsWith("/home", b.Url);
            Assert.Contains(Browser.Site + "/pages/patient~info", LogIn(email, "pw-new").Trail);

            // A q value encrypted with the reset key but naming no user must be reported as
            // expired. It is escaped because the encrypted text goes into a query string.
            b.Get("/reset?q=" + Uri.EscapeDataString(new encryption("<reset-key>").encryptValue("NOSUCH")));
            Assert.Contains("This reset link has expired", b.Html);
        }

        [Fact]
        public void SubscribeSavesOnceAndContactMailsSupport()
        {
            string email = NewEmail();
            Browser b = new Browser();
            b.Get("/home");
            b.Click("btnSubscribe", new Dictionary<string, string> { { "txbEmailSubscribe", email }, { "txtNameSubscribe", "Sue" } });
            Assert.Contains("Thank you for subscribing.", b.Html);
            // Subscribing the same address again with a new name must leave exactly one row under
            // the later name.
            b.Click("btnSubscribe", new Dictionary<string, string> { { "txbEmailSubscribe", email }, { "txtNameSubscribe", "Susan" } });
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Subscriber WHERE email=@0 AND name='Susan'", email)));

            string tag = Guid.NewGuid().ToString("N");
            b.Click("btnSendContact", new Dictionary<string, string> { { "txtContactName", "Carl" }, { "txtContactFromEmail", email }, { "txtContactMessage", "Hello " + tag } });
            // Mail.To matches the To header, so this finds the message the contact form sent to
            // support carrying the unique tag.
            Assert.NotNull(Mail.To("support@palette.example", "Hello " + tag));
        }
    }
}
