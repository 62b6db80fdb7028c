using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using framework_business;
using Xunit;

namespace palette.tests
{
    /// <summary>the surface designer and the surfaces on canvas pages</summary>
    public class SurfaceTests
    {
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        private static void AddField(Browser b, string type, string display, Dictionary<string, string> extra = null)
        {
            b.Click("btnNewField");
            Dictionary<string, string> form = new Dictionary<string, string> { { "ddFieldTypes", type }, { "txtDisplay", display }, { "chkActiveField", "on" } };
            b.PostBack("ddFieldTypes", "", form);
            if (extra != null) foreach (KeyValuePair<string, string> e in extra) form[e.Key] = e.Value;
            b.Click("btnSaveSurfaceField", form);
            b.Click("btnCancelSurfaceField");
        }

        private static string FieldId(string name)
        {
            return Db.Scalar("SELECT recId FROM pal_SurfaceField WHERE surfaceFieldName=@0 ORDER BY recId DESC LIMIT 1", name).ToString();
        }

        private static string Option(Browser b, string select, string text)
        {
            Match s = Regex.Match(b.Html, "<select[^>]*name=\"[^\"]*" + select + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            return Regex.Match(s.Groups[1].Value, "value=\"([^\"]*)\">" + Regex.Escape(text) + "<").Groups[1].Value;
        }

        [Fact]
        public void DesignerBuildsASurfaceWithFieldsPicklistsGridOptionsPreviewAndDeletesIt()
        {
            string t = Tag();
            int content = xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Consent " + t, contentHTML = "<p>I consent " + t + "</p>", isActive = true });
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Surface.aspx");
            b.PostBack("btnNewSurface");
            b.Click("btnSave", new Dictionary<string, string> { { "txtSurface", "Kids " + t }, { "chkActive", "on" } });
            AddField(b, "1", "Kid");
            AddField(b, "3", "Kid Name", new Dictionary<string, string> { { "ddParentFields", FieldId("Kid") }, { "chkGridActive", "on" } });

            b.Get("/Admin_Surface.aspx");
            b.PostBack("btnNewSurface");
            b.Click("btnSave", new Dictionary<string, string> { { "txtSurface", "Clients " + t }, { "chkActive", "on" } });
            Assert.Contains("your surface app was created successfully.", b.Html);

            b.Click("btnLookCat");
            b.Click("btnNewCategory");
            b.Click("surfaceLookupCategories1$btnSave", new Dictionary<string, string> { { "surfaceLookupCategories1$txtCategory", "Colours " + t }, { "surfaceLookupCategories1$chkActiveCategory", "on" } });
            string category = Db.Scalar("SELECT recId FROM pal_SurfaceLookupCategory WHERE lookupCategory=@0", "Colours " + t).ToString();
            b.Click("btnCloseCategory");
            b.PostBack("ddCategorySelect", "", new Dictionary<string, string> { { "ddCategorySelect", category } });
            foreach (string colour in new[] { "Red", "Blue" })
            {
                b.Click("surfaceLookups1$btnNewPicklist");
                b.Click("surfaceLookups1$btnSave", new Dictionary<string, string> { { "surfaceLookups1$txtDisplay", colour }, { "surfaceLookups1$chkActive", "on" } });
                b.Click("surfaceLookups1$btnCancel");
            }
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceLookup WHERE categoryId=@0", category)));
            b.Click("btnClosePicklist");

            AddField(b, "1", "Details");
            AddField(b, "2", "Person", new Dictionary<string, string> { { "ddParentFields", FieldId("Details") } });
            string group = FieldId("Details_Person");
            AddField(b, "3", "Full Name", new Dictionary<string, string> { { "ddParentFields", group }, { "chkGridActive", "on" }, { "chkRequired", "on" }, { "chkUnique", "on" } });
            AddField(b, "4", "Age", new Dictionary<string, string> { { "ddParentFields", group }, { "chkGridActive", "on" } });
            AddField(b, "5", "Weight", new Dictionary<string, string> { { "ddParentFields", group } });
            AddField(b, "7", "Born", new Dictionary<string, string> { { "ddParentFields", group }, { "chkDefaultCurrent", "on" } });
            AddField(b, "8", "Member", new Dictionary<string, string> { { "ddParentFields", group }, { "chkGridActive", "on" } });
            AddField(b, "6", "Colour", new Dictionary<string, string> { { "ddParentFields", group }, { "ddLookupCategory", category }, { "chkGridActive", "on" } });
            AddField(b, "9", "Shade", new Dictionary<string, string> { { "ddParentFields", group }, { "ddLookupCategory", category } });
            AddField(b, "21", "Remarks", new Dictionary<string, string> { { "ddParentFields", group } });
            AddField(b, "18", "Consent", new Dictionary<string, string> { { "ddParentFields", group }, { "ddContent", content.ToString() } });
            AddField(b, "11", "Children", new Dictionary<string, string> { { "ddParentFields", group }, { "ddSurfaceApps", "Kids" + t } });
            Assert.Contains(">RadioButtonList<", b.Html);
            Assert.Equal(12L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceField f JOIN pal_Surface s ON s.recId=f.surfaceId WHERE s.surface=@0", "Clients " + t)));

            b.Click("btnGrid");
            b.PostBack("surfaceGrids1$chkIsTabbed", "", new Dictionary<string, string> { { "surfaceGrids1$chkIsTabbed", "on" } });
            b.Click("surfaceGrids1$btnSave");
            Assert.True(Convert.ToBoolean(Db.Scalar("SELECT isTabbed FROM pal_SurfaceGridOptions o JOIN pal_Surface s ON s.recId=o.surfaceId WHERE s.surface=@0", "Clients " + t)));

            b.PostBack("lnkPreview");
            Assert.Matches("upPreview.*pnlSurfaceGrid", b.Html.Replace("\n", " "));
            string markup = System.IO.File.ReadAllText(MediaAndUsersTests.WebPath("controls", "surface", "Clients" + t + ".ascx"));
            Assert.Contains("<asp:ListItem Value=\"" + Db.Scalar("SELECT recId FROM pal_SurfaceLookup WHERE categoryId=@0 AND display='Blue'", category) + "\">Blue</asp:ListItem>", markup);
            Assert.Contains("<asp:PlaceHolder ID=\"Details_Person_Children\"", markup);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Clients " + t, "lnkRemove"));
            Assert.Contains("the selected Surface was deleted successfully.", b.Html);
            Assert.False(System.IO.File.Exists(MediaAndUsersTests.WebPath("controls", "surface", "Clients" + t + ".ascx")));
        }
    }
}
