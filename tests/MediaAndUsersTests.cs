/*
 * Checks banners, gallery pictures and admin users end to end through the admin pages. It then
 * verifies what a page message cannot show: image files on disk, stored rows through Db.Scalar and
 * xData, the public home page, and a new administrator's access. Png makes upload bytes in memory.
 * WebPath turns Mail.Folder back into the site's web directory, so the tests find uploaded files
 * where the site wrote them. Each test tags its titles and addresses with Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using framework_business;
using framework_library;
using Xunit;

namespace palette.tests
{
    /// <summary>banners, gallery and admin users</summary>
    public class MediaAndUsersTests
    {
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Returns a solid SteelBlue PNG of the given size. The Graphics is disposed before the
        /// save, so the fill is complete before encoding.
        /// </summary>
        public static byte[] Png(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static string WebPath(params string[] parts)
        {
            // Mail.Folder ends in web/App_Data/mail, so two GetDirectoryName calls reach web; e.g.
            // WebPath("upload", "gallery", "thumb", "Gallery", f) yields
            // web/upload/gallery/thumb/Gallery/f.
            return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Mail.Folder)), Path.Combine(parts));
        }

        [Fact]
        public void BannerIsCroppedToItsTypeEditedShownInTheSliderAndDeleted()
        {
            string t = Tag();
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Banners.aspx");
            b.Click("btnNewBanner");
            // Picking banner type 1 posts back and shows the size that type needs, which is the
            // size the saved file is checked against.
            b.PostBack("ddBannerTypes", "", new Dictionary<string, string> { { "ddBannerTypes", "1" } });
            Assert.Contains("(Width: 1140 by Height: 400)", b.Html);
            // Dates are typed day first. Starting yesterday and ending in five days keeps the
            // banner current, so the home slider shows it.
            Dictionary<string, string> form = new Dictionary<string, string> { { "txtBanner", "Spring " + t }, { "txtCaption", "Caption " + t }, { "ddBannerTypes", "1" },
                { "txbStartDate", DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy") }, { "txbEndDate", DateTime.Today.AddDays(5).ToString("dd/MM/yyyy") } };
            // The 2000 by 1000 upload is larger both ways than 1140 by 400. The file saved under
            // its uploaded name in upload/banner/Slider must come out at exactly the type's size.
            b.Upload("btnSave", form, "fuBanner", "spring" + t + ".png", Png(2000, 1000));
            Assert.Contains("your Banner was created successfully.", b.Html);
            using (Image saved = Image.FromFile(WebPath("upload", "banner", "Slider", "spring" + t + ".png")))
                Assert.Equal(new Size(1140, 400), saved.Size);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Spring " + t, "lnkEdit"));
            b.Click("btnSave", new Dictionary<string, string> { { "txtCaption", "Later " + t } });
            Assert.Contains("your changes were updated successfully.", b.Html);

            // A new Browser is not signed in, so this checks the public home page.
            Browser home = new Browser();
            home.Get("/home");
            Assert.Contains("/upload/banner/Slider/spring" + t + ".png", home.Html);
            Assert.Contains("Later " + t, home.Html);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Spring " + t, "lnkRemove"));
            Assert.Contains("the selected Banner was deleted successfully.", b.Html);

            // a banner saved without a picture has no file name
            b.Click("btnNewBanner");
            b.Click("btnSave", new Dictionary<string, string> { { "txtBanner", "Plain " + t }, { "ddBannerTypes", "1" } });
            // With no upload the stored fileName is an empty string, not NULL, as the equality
            // with "" shows.
            Assert.Equal("", Db.Scalar("SELECT fileName FROM pal_Banner WHERE title=@0", "Plain " + t));
            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Plain " + t, "lnkRemove"));
        }

        [Fact]
        public void GalleryPictureGetsAThumbIsEditedDeletedAndANonImageIsRefused()
        {
            string t = Tag();
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Gallery.aspx");
            b.Click("btnNewGallery");
            b.Upload("btnSave", new Dictionary<string, string> { { "txtTitle", "Clinic " + t }, { "ddGalleryTypes", "2" }, { "chkActive", "on" } }, "fuGallery", "clinic.png", Png(800, 600));
            Assert.Contains("your Gallery was created successfully.", b.Html);
            // The stored file name is read back rather than assumed from clinic.png, and both the
            // image and its thumbnail are looked up under it.
            string file = (string)Db.Scalar("SELECT fileName FROM pal_Gallery WHERE title=@0", "Clinic " + t);
            Assert.True(File.Exists(WebPath("upload", "gallery", "image", "Gallery", file)));
            using (Image thumb = Image.FromFile(WebPath("upload", "gallery", "thumb", "Gallery", file)))
                Assert.Equal(new Size(383, 264), thumb.Size);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Clinic " + t, "lnkEdit"));
            b.Click("btnSave", new Dictionary<string, string> { { "txtDescription", "Our rooms " + t } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            // Editing the description must leave the stored file name unchanged.
            Assert.Equal(file, Db.Scalar("SELECT fileName FROM pal_Gallery WHERE title=@0", "Clinic " + t));

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Clinic " + t, "lnkRemove"));
            Assert.Contains("the selected Gallery was deleted successfully.", b.Html);

            b.Click("btnNewGallery");
            // Two text bytes under a .txt name must end on the error page, and Db.Scalar's null
            // shows no row was written.
            b.Upload("btnSave", new Dictionary<string, string> { { "txtTitle", "Notes " + t }, { "ddGalleryTypes", "2" } }, "fuGallery", "notes.txt", new byte[] { 65, 66 });
            Assert.EndsWith("/error", b.Url);
            Assert.Null(Db.Scalar("SELECT recId FROM pal_Gallery WHERE title=@0", "Notes " + t));
        }

        [Fact]
        public void AdminUsersAddsEditsDeletesAndTheNewAdministratorSignsInToItsPagesOnly()
        {
            string t = Tag();
            string admin = "adm" + t + "@palette.example", tech = "tech" + t + "@palette.example";
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Users.aspx");
            b.Click("btnNewUser");
            Dictionary<string, string> form = new Dictionary<string, string> { { "txtName", "Ada" }, { "txtSurname", "Min" + t }, { "txtEmail", admin }, { "txtPassword", "Adm-" + t }, { "ddUserType", "10" }, { "chkActive", "on" } };
            // The user type is posted back before saving so the form matches type 10; each user
            // below does the same.
            b.PostBack("ddUserType", "", form);
            b.Click("btnSave", form);
            Assert.Contains("your user was created successfully.", b.Html);

            b.Click("btnCancel");
            b.Click("btnNewUser");
            form = new Dictionary<string, string> { { "txtName", "Tec" }, { "txtSurname", "Hnical" + t }, { "txtEmail", tech }, { "txtPassword", "Tec-" + t }, { "ddUserType", "8" }, { "chkActive", "on" } };
            b.PostBack("ddUserType", "", form);
            // chkIsSetup and lstModules are added only after the type-8 postback. The saved row
            // must show isSetup true and modules "12".
            form["chkIsSetup"] = "on";
            form["lstModules"] = "12";
            b.Click("btnSave", form);
            oUser saved = (oUser)xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "email", tech, "", "pal_", true)[0];
            Assert.True(saved.isSetup);
            Assert.Equal("12", saved.modules);

            b.Click("btnCancel");
            b.Click("btnNewUser");
            // Reusing the technical user's form, e-mail included, makes this save a duplicate.
            b.PostBack("ddUserType", "", form);
            b.Click("btnSave", form);
            Assert.Contains("An user with this email already exists on the system", b.Html);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, tech, "lnkEdit"));
            // The edit form shows the stored password as plain text, so the save posts it back
            // unchanged along with the new phone number.
            Assert.Equal("Tec-" + t, b.Value("txtPassword"));
            b.Click("btnSave", new Dictionary<string, string> { { "txtTel", "021 555" }, { "txtPassword", "Tec-" + t } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, tech, "lnkRemove"));
            Assert.Contains("the selected user was deleted successfully.", b.Html);

            // The type-10 administrator created at the start signs in to Admin.aspx, yet the
            // banners page must offer it no btnNewBanner.
            Browser signedIn = AdminSignInTests.SignIn(admin, "Adm-" + t);
            Assert.EndsWith("/Admin.aspx", signedIn.Url);
            signedIn.Get("/Admin_Banners.aspx");
            Assert.DoesNotContain("btnNewBanner", signedIn.Html);
        }
    }
}
