/*
 * Integration tests that drive the surface designer and canvas pages through a scripted Browser
 * and check the results in the database, in rendered HTML and in files written under the web root.
 * A surface is built either through the designer, with AddField posting one field at a time, or
 * directly as stored rows by SurfaceCanvas, which returns the canvas page that shows it. Staff and
 * AdminSignInTests.SetupAdmin give the two signed-in sessions the tests use. Every record name
 * carries a Tag suffix, and SQL lookups by name then find only the rows of the current run. Many
 * steps depend on the page state left by the previous postback, so their order matters.
 */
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
        /// <summary>
        /// Gives the first 8 hex digits of a new GUID ("N" format has no dashes), so each call
        /// gives a fresh suffix for names.
        /// </summary>
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Adds one field through the open designer and closes its form again, leaving the field
        /// list ready for the next call.
        /// </summary>
        private static void AddField(Browser b, string type, string display, Dictionary<string, string> extra = null)
        {
            // Opens an empty field form inside the upSurfaceFields update panel.
            b.Async("upSurfaceFields", "btnNewField");
            // The same dictionary is posted twice: first with the field type alone, then, after
            // the extra values are merged in, for the save.
            Dictionary<string, string> form = new Dictionary<string, string> { { "ddFieldTypes", type }, { "txtDisplay", display }, { "chkActiveField", "on" } };
            // The type change is posted before the extra values are filled in, so the save posts
            // against the form as it stands after the type change.
            b.Async("upSurfaceFields", "ddFieldTypes", form);
            // Later keys overwrite earlier ones, so extra can also replace type, display or the
            // active flag.
            if (extra != null) foreach (KeyValuePair<string, string> e in extra) form[e.Key] = e.Value;
            b.Async("upSurfaceFields", "btnSaveSurfaceField", form);
            // The async response body reports a server error as an "|error|" entry, so a failed
            // save fails the calling test here.
            Assert.DoesNotContain("|error|", b.Delta);
            // Cancelling closes the field form, so the next AddField starts from the list again.
            b.Async("upSurfaceFields", "btnCancelSurfaceField");
        }

        /// <summary>
        /// Field names are not unique across runs, so the newest recId wins; the result is then the
        /// field just added by this run. A name with no field is not handled.
        /// </summary>
        private static string FieldId(string name)
        {
            return Db.Scalar("SELECT recId FROM pal_SurfaceField WHERE surfaceFieldName=@0 ORDER BY recId DESC LIMIT 1", name).ToString();
        }

        /// <summary>
        /// Finds the select whose name attribute contains the given text, then returns the value of
        /// the option whose label is exactly that text. With no match the empty string comes back.
        /// Only the label is regex-escaped, and the value must be the option's last attribute.
        /// </summary>
        private static string Option(Browser b, string select, string text)
        {
            Match s = Regex.Match(b.Html, "<select[^>]*name=\"[^\"]*" + select + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            return Regex.Match(s.Groups[1].Value, "value=\"([^\"]*)\">" + Regex.Escape(text) + "<").Groups[1].Value;
        }

        [Fact]
        public void DesignerBuildsASurfaceWithFieldsPicklistsGridOptionsPreviewAndDeletesIt()
        {
            // One suffix for all names in this test keeps them apart from earlier runs.
            string t = Tag();
            // A content record for the consent field (type 18) added below, which links to it
            // through ddContent.
            int content = xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Consent " + t, contentHTML = "<p>I consent " + t + "</p>", isActive = true });
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Surface.aspx");
            b.PostBack("btnNewSurface");
            // A first surface built with full postbacks. The child-surface field "Children" added
            // later points at it.
            b.Click("btnSave", new Dictionary<string, string> { { "txtSurface", "Kids " + t }, { "chkActive", "on" } });
            // Field names join the parent's name and the display, so the group below is
            // "Kid_About", and FieldId finds each parent by that name.
            AddField(b, "1", "Kid");
            AddField(b, "2", "About", new Dictionary<string, string> { { "ddParentFields", FieldId("Kid") } });
            AddField(b, "3", "Kid Name", new Dictionary<string, string> { { "ddParentFields", FieldId("Kid_About") }, { "chkGridActive", "on" } });

            // A fresh load before the second surface, built this time with async postbacks as a
            // browser sends them.
            b.Get("/Admin_Surface.aspx");
            b.Async("upSurface", "btnNewSurface");
            b.Async("upSurfaceFields", "btnSave", new Dictionary<string, string> { { "txtSurface", "Clients " + t }, { "chkActive", "on" } });
            Assert.Contains("your surface app was created successfully.", b.Html);

            b.Async("upSurfaceFields", "btnLookCat");
            b.Async("upLookupCategories", "btnNewCategory");
            // Controls inside the category user control carry the "surfaceLookupCategories1$"
            // prefix in their posted names.
            b.Async("upLookupCategories", "surfaceLookupCategories1$btnSave", new Dictionary<string, string> { { "surfaceLookupCategories1$txtCategory", "Colours " + t }, { "surfaceLookupCategories1$chkActiveCategory", "on" } });
            // Panels lists the update panels the async response refreshed.
            Assert.Contains("ctl00_cphMain_surface1_upLookupCategories", b.Panels);
            // The generated recId is read back, because the category drop-down posts ids, not
            // names.
            string category = Db.Scalar("SELECT recId FROM pal_SurfaceLookupCategory WHERE lookupCategory=@0", "Colours " + t).ToString();
            b.Click("btnCloseCategory");
            // Choosing the category makes the picklist editor work on it, so the two items below
            // land in that category.
            b.PostBack("ddCategorySelect", "", new Dictionary<string, string> { { "ddCategorySelect", category } });
            foreach (string colour in new[] { "Red", "Blue" })
            {
                b.Click("surfaceLookups1$btnNewPicklist");
                // Each pass opens a new picklist item, saves it and closes its form; the database
                // check below expects exactly 2 items.
                b.Click("surfaceLookups1$btnSave", new Dictionary<string, string> { { "surfaceLookups1$txtDisplay", colour }, { "surfaceLookups1$chkActive", "on" } });
                b.Click("surfaceLookups1$btnCancel");
            }
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceLookup WHERE categoryId=@0", category)));
            b.Click("btnClosePicklist");

            AddField(b, "1", "Details");
            AddField(b, "2", "Person", new Dictionary<string, string> { { "ddParentFields", FieldId("Details") } });
            // The group's id is kept because every field below hangs under "Details_Person".
            string group = FieldId("Details_Person");
            AddField(b, "3", "Full Name", new Dictionary<string, string> { { "ddParentFields", group }, { "chkGridActive", "on" }, { "chkRequired", "on" }, { "chkUnique", "on" } });
            // Sequence 5 is given only to Age; the checks below expect it back when the field is
            // edited.
            AddField(b, "4", "Age", new Dictionary<string, string> { { "ddParentFields", group }, { "chkGridActive", "on" }, { "ddSequence", "5" } });
            AddField(b, "5", "Weight", new Dictionary<string, string> { { "ddParentFields", group } });
            AddField(b, "7", "Born", new Dictionary<string, string> { { "ddParentFields", group }, { "chkDefaultCurrent", "on" } });
            AddField(b, "8", "Member", new Dictionary<string, string> { { "ddParentFields", group }, { "chkGridActive", "on" } });
            AddField(b, "6", "Colour", new Dictionary<string, string> { { "ddParentFields", group }, { "ddLookupCategory", category }, { "chkGridActive", "on" } });
            AddField(b, "9", "Shade", new Dictionary<string, string> { { "ddParentFields", group }, { "ddLookupCategory", category } });
            AddField(b, "21", "Remarks", new Dictionary<string, string> { { "ddParentFields", group } });
            AddField(b, "18", "Consent", new Dictionary<string, string> { { "ddParentFields", group }, { "ddContent", content.ToString() } });
            // Type 11 links a child surface through ddSurfaceApps.
            AddField(b, "11", "Children", new Dictionary<string, string> { { "ddParentFields", group }, { "ddSurfaceApps", "Kids" + t } });
            // The field list shows the type of each field; this text comes from one of the types
            // added above.
            Assert.Contains(">RadioButtonList<", b.Html);
            // 12 fields in all: the tab, the group and ten fields under it. The three fields of
            // the Kids surface belong to another surface and are not counted.
            Assert.Equal(12L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceField f JOIN pal_Surface s ON s.recId=f.surfaceId WHERE s.surface=@0", "Clients " + t)));
            // a field opens at its own sequence, and the list of sequences keeps its numbers
            b.Async("upSurfaceFields", CanvasTests.RowLink(b, ">Age<", "lnkEditField"));
            Assert.Contains("<option selected=\"selected\" value=\"5\">5</option>", b.Html);
            b.Async("upSurfaceFields", "btnCancelSurfaceField");
            b.Async("upSurfaceFields", CanvasTests.RowLink(b, ">Weight<", "lnkEditField"));
            // Weight was saved with no sequence chosen, and its form opens at 0, which the list
            // still offers.
            Assert.Contains("<option selected=\"selected\" value=\"0\">0</option>", b.Html);
            b.Async("upSurfaceFields", "btnCancelSurfaceField");

            b.Async("upSurfaceFields", "btnGrid");
            // Newlines are replaced because "." in the pattern does not match them. Full Name is a
            // grid field, so it must appear as a column in the grid options panel.
            Assert.Matches("upGridOptions.*<th>Full Name</th>", b.Html.Replace("\n", " "));
            // Ticking the box is posted on its own first; the save then posts without it in the
            // form data.
            b.Async("upGridOptions", "surfaceGrids1$chkIsTabbed", new Dictionary<string, string> { { "surfaceGrids1$chkIsTabbed", "on" } });
            b.Async("upGridOptions", "surfaceGrids1$btnSave");
            // Of the refreshed panels whose ids contain upGridOptions or upSurface, only the grid
            // options panel may appear, so the save does not redraw the designer panels.
            Assert.Equal(new[] { "ctl00_cphMain_surface1_upGridOptions" }, b.Panels.Where(p => p.Contains("upGridOptions") || p.Contains("upSurface")));
            Assert.True(Convert.ToBoolean(Db.Scalar("SELECT isTabbed FROM pal_SurfaceGridOptions o JOIN pal_Surface s ON s.recId=o.surfaceId WHERE s.surface=@0", "Clients " + t)));

            b.Async("upSurfaceFields", "lnkPreview");
            Assert.DoesNotContain("|error|", b.Delta);
            // The preview has to render without a server error and show the surface's grid inside
            // the preview panel.
            Assert.Matches("upPreview.*pnlSurfaceGrid", b.Html.Replace("\n", " "));
            // The preview writes a user control named after the surface, spaces removed, so
            // "Clients " + t gives "Clients" + t + ".ascx".
            string markup = System.IO.File.ReadAllText(MediaAndUsersTests.WebPath("controls", "surface", "Clients" + t + ".ascx"));
            // Picklist items in the markup carry the lookup's recId as value and its display as
            // text.
            Assert.Contains("<asp:ListItem Value=\"" + Db.Scalar("SELECT recId FROM pal_SurfaceLookup WHERE categoryId=@0 AND display='Blue'", category) + "\">Blue</asp:ListItem>", markup);
            // The child-surface field becomes a placeholder whose ID is the field name
            // "Details_Person_Children".
            Assert.Contains("<asp:PlaceHolder ID=\"Details_Person_Children\"", markup);

            b.Click("btnCancel");
            // The remove link is found in the surface list row by the surface's display name.
            b.PostBack(CanvasTests.RowLink(b, "Clients " + t, "lnkRemove"));
            Assert.Contains("the selected Surface was deleted successfully.", b.Html);
            // Deleting the surface also deletes its generated control file.
            Assert.False(System.IO.File.Exists(MediaAndUsersTests.WebPath("controls", "surface", "Clients" + t + ".ascx")));

            // a field is saved before the surface has a group to put it in
            b.Async("upSurface", "btnNewSurface");
            // A surface with no tab or group yet.
            b.Async("upSurfaceFields", "btnSave", new Dictionary<string, string> { { "txtSurface", "Loose " + t }, { "chkActive", "on" } });
            AddField(b, "3", "Note");
            // With no parent, both the tab and group parts of the name are empty, so "Note"
            // becomes "__Note", two underscores then the display.
            Assert.Equal("__Note", Db.Scalar("SELECT f.surfaceFieldName FROM pal_SurfaceField f JOIN pal_Surface s ON s.recId=f.surfaceId WHERE s.surface=@0", "Loose " + t));
        }

        /// <summary>a surface of a tab, a group and four grid fields on a canvas page, made as the designer stores them</summary>
        public static string SurfaceCanvas(string t, bool wizard, int editType)
        {
            // Rows are written directly with xData.SaveTyped, as the designer would store them,
            // and no admin session is needed.
            int surface = xData.SaveTyped("recId", typeof(oSurface), new oSurface { surface = "People " + t, name = "People" + t, isActive = true, isWizzard = wizard });
            // Each field is given this surface and the active flag, and the new recId comes back
            // so it can serve as parentId for the fields below.
            Func<oSurfaceField, int> add = f => { f.surfaceId = surface; f.isActive = true; return xData.SaveTyped("recId", typeof(oSurfaceField), f); };
            // Type 1 is a tab at the top level and type 2 a group under it. Field names join the
            // parent names with underscores: Main, Main_Who, Main_Who_Name.
            int tab = add(new oSurfaceField { surfaceFieldTypeId = 1, surfaceFieldDisplay = "Main", surfaceFieldName = "Main", sequence = 1 });
            int group = add(new oSurfaceField { surfaceFieldTypeId = 2, parentId = tab, surfaceFieldDisplay = "Who", surfaceFieldName = "Main_Who", sequence = 2 });
            // The category's two items, Small and Large, feed the Size picklist (type 6), which
            // refers to the category by recId.
            int category = xData.SaveTyped("recId", typeof(oSurfaceLookupCategory), new oSurfaceLookupCategory { lookupCategory = "Sizes " + t, isActive = true });
            xData.SaveTyped("recId", typeof(oSurfaceLookup), new oSurfaceLookup { categoryId = category, display = "Small", isActive = true, sequence = 1 });
            xData.SaveTyped("recId", typeof(oSurfaceLookup), new oSurfaceLookup { categoryId = category, display = "Large", isActive = true, sequence = 2 });
            // Name is required, unique and shown in the grid; the canvas tests check these rules
            // on it.
            add(new oSurfaceField { surfaceFieldTypeId = 3, parentId = group, surfaceFieldDisplay = "Name", surfaceFieldName = "Main_Who_Name", sequence = 3, isGrid = true, required = true, isUnique = true });
            add(new oSurfaceField { surfaceFieldTypeId = 4, parentId = group, surfaceFieldDisplay = "Age", surfaceFieldName = "Main_Who_Age", sequence = 4, isGrid = true });
            add(new oSurfaceField { surfaceFieldTypeId = 8, parentId = group, surfaceFieldDisplay = "Member", surfaceFieldName = "Main_Who_Member", sequence = 5, isGrid = true });
            add(new oSurfaceField { surfaceFieldTypeId = 6, parentId = group, surfaceFieldDisplay = "Size", surfaceFieldName = "Main_Who_Size", sequence = 6, isGrid = true, lookupCategory = category });
            // A wizard surface gets a second tab, so the steps run Main, then More.
            if (wizard)
            {
                int second = add(new oSurfaceField { surfaceFieldTypeId = 1, surfaceFieldDisplay = "More", surfaceFieldName = "More", sequence = 7 });
                // Town sits directly under its tab with no group, so its name has an empty middle
                // part: "More__Town".
                add(new oSurfaceField { surfaceFieldTypeId = 3, parentId = second, surfaceFieldDisplay = "Town", surfaceFieldName = "More__Town", sequence = 8 });
            }
            // The edit type comes from the caller; the theory below runs it as 2 and 3, the other
            // tests as 1.
            xData.SaveTyped("recId", typeof(oSurfaceGridOptions), new oSurfaceGridOptions { surfaceId = surface, surfaceGridEditTypeId = editType, pagingCount = 10 });
            int canvas = xData.SaveTyped("recId", typeof(oCanvas), new oCanvas { name = "people~" + t, display = "People " + t, isActive = true, isPanelShown = true });
            // This metadata row ties the canvas to the surface (entityId) under module 2, so the
            // surface appears on the canvas page.
            xData.SaveTyped("recId", typeof(oCanvasMetaData), new oCanvasMetaData { canvasId = canvas, moduleId = 2, entityId = surface, isActive = true, sequence = 1 });
            // The returned path is built from the canvas name saved above, so the two must keep
            // the same "people~" + t form.
            return "/pages/people~" + t;
        }

        /// <summary>a staff member signed in on the public site, as the surfaces' audit notes need</summary>
        public static Browser Staff(int userType = (int)pNums.UserType.Manager)
        {
            // A fresh address for each call, so repeated sign-ups never clash on email.
            string email = "staff" + Tag() + "@palette.example";
            // The password is stored encrypted with the framework's encryption helper, and the
            // login below posts the plain value "pw".
            xData.SaveTyped("recId", typeof(oUser), new oUser { name = "Sam", surname = "Staff", email = email, customerCode = "PALETTE-1", isActive = true,
                userType = userType, password = new framework_library.encryption("<encryption-key>").encryptValue("pw") }, "pal_", true);
            Browser b = new Browser();
            // Signs in through the login form on the public home page, and returns the browser
            // with that session.
            b.Get("/home");
            b.Click("btnLogin", new Dictionary<string, string> { { "txbLoginEmail", email }, { "txbLoginPassword", "pw" } });
            return b;
        }

        /// <summary>
        /// Gives the recId of a Sizes item by its display; picklists post this id as their value.
        /// </summary>
        private static string Size(string t, string display)
        {
            return Db.Scalar("SELECT l.recId FROM pal_SurfaceLookup l JOIN pal_SurfaceLookupCategory c ON c.recId=l.categoryId WHERE c.lookupCategory=@0 AND l.display=@1", "Sizes " + t, display).ToString();
        }

        [Fact]
        public void CanvasSurfaceSavesItemsWithANoteRefusesDuplicatesAndEmptyRequiredFieldsEditsViewsAndDeletes()
        {
            string t = Tag();
            // Edit type 1; the grid rows open the item form for edits.
            string page = SurfaceCanvas(t, false, 1);
            Browser b = Staff();
            b.Get(page);
            b.Click("btnNew");
            // The checkbox posts "on"; the picklist posts the lookup's recId.
            b.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Name", "Ann " + t }, { "Main_Who_Age", "41" }, { "Main_Who_Member", "on" }, { "Main_Who_Size", Size(t, "Large") } });
            Assert.Contains("your item was created successfully.", b.Html);
            object item = Db.Scalar("SELECT i.recId FROM pal_SurfaceItem i JOIN pal_Surface s ON s.recId=i.surfaceId WHERE s.name=@0", "People" + t);
            // Six data rows, as many as the surface has fields, tab and group included.
            Assert.Equal(6L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceFieldData WHERE surfaceItemId=@0", item)));
            // Creating an item writes an audit note under module 2 with the item's recId as
            // entityId.
            Assert.Equal("Surface Item Created", Db.Scalar("SELECT title FROM pal_Note WHERE moduleId=2 AND entityId=@0", item));

            b.Click("btnCancel");
            Assert.Contains("Ann " + t, b.Html);
            // Dropping "Large</option>" removes the drop-down option text, so the match must come
            // from the grid cell.
            Assert.Contains(">Large<", b.Html.Replace("Large</option>", ""));
            b.Click("btnNew");
            // A lowercase "ann" still clashes, so the uniqueness check does not go by case.
            b.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Name", "ann " + t } });
            Assert.Contains("Name is not unique.", b.Html);
            // An empty required name is refused even when other fields are filled.
            b.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Name", "" }, { "Main_Who_Age", "7" } });
            Assert.Contains("Name is required.", b.Html);
            // Neither refused save added an item, so the count stays at 1.
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceItem i JOIN pal_Surface s ON s.recId=i.surfaceId WHERE s.name=@0", "People" + t)));

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Ann " + t, "lnkEdit"));
            Assert.Equal("41", b.Value("Main_Who_Age"));
            b.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Age", "42" } });
            Assert.Contains("your item was updated successfully.", b.Html);
            // Age is stored as a number in surfaceFieldValueNum, and the edit changed 41 to 42.
            Assert.Equal(42, Convert.ToInt32(Db.Scalar("SELECT surfaceFieldValueNum FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId=d.surfaceFieldID WHERE d.surfaceItemId=@0 AND f.surfaceFieldName='Main_Who_Age'", item)));

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Ann " + t, "lnkView"));
            // The view shows the checkbox as "Yes" and the picklist by its display, not by its id.
            Assert.Matches("lblvMain_Who_Member\">Yes<", b.Html);
            Assert.Matches("lblvMain_Who_Size\">Large<", b.Html);
            b.Click("btnClose");
            b.PostBack(CanvasTests.RowLink(b, "Ann " + t, "lnkRemove"));
            Assert.Contains("the selected item was deleted successfully.", b.Html);
            // Deleting the item also removes its field data rows.
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceFieldData WHERE surfaceItemId=@0", item)));

            // the grid shows a value as written
            b.Click("btnNew");
            b.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Name", "Tom & Jerry " + t } });
            b.Click("btnCancel");
            // The ampersand reaches the grid HTML-encoded just once, as "&amp;".
            Assert.Contains(">Tom &amp; Jerry " + t + "</span>", b.Html);
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        public void GridEditTypesSaveRowsInPlace(int editType)
        {
            string t = Tag();
            // Edit types 2 and 3 both save a row from within the grid.
            string page = SurfaceCanvas(t, false, editType);
            Browser b = Staff();
            b.Get(page);
            b.Click("btnNew");
            b.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Name", "Bob " + t }, { "Main_Who_Age", "30" }, { "Main_Who_Size", Size(t, "Large") } });
            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Bob " + t, "lnkEdit"));
            Assert.Equal("30", b.Value("Main_Who_Age"));
            // lnkSaveRow posts the row with only the new age; the row's other values must stay as
            // they were.
            b.PostBack(CanvasTests.RowLink(b, "Bob " + t, "lnkSaveRow"), "", new Dictionary<string, string> { { "Main_Who_Age", "31" } });
            // No item id is needed in the query: the surface is new to this run and holds one
            // item.
            Assert.Equal(31, Convert.ToInt32(Db.Scalar("SELECT d.surfaceFieldValueNum FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId=d.surfaceFieldID JOIN pal_Surface s ON s.recId=f.surfaceId WHERE s.name=@0 AND f.surfaceFieldName='Main_Who_Age'", "People" + t)));
            // Size was not posted in the row save, and the Large lookup id must still be stored.
            Assert.Equal(Size(t, "Large"), Db.Scalar("SELECT d.surfaceFieldLookupID FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId=d.surfaceFieldID JOIN pal_Surface s ON s.recId=f.surfaceId WHERE s.name=@0 AND f.surfaceFieldName='Main_Who_Size'", "People" + t).ToString());
        }

        [Fact]
        public void PicklistBoundToTheMedicalSchemesSavesAndKeepsTheChosenSchemeByItsCode()
        {
            string t = Tag();
            // The scheme's code and name both carry the suffix, so the picklist option is this
            // run's.
            xData.SaveTyped("recId", typeof(oMedicalScheme), new oMedicalScheme { code = "GE" + t, name = "Gems " + t });
            string page = SurfaceCanvas(t, false, 1);
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Surface.aspx");
            b.PostBack(CanvasTests.RowLink(b, "People " + t, "lnkEdit"));
            // Type 6 bound through ddModuleLookup takes its options from the oMedicalScheme
            // records instead of a lookup category.
            AddField(b, "6", "Scheme", new Dictionary<string, string> { { "ddParentFields", FieldId("Main_Who") }, { "ddModuleLookup", "oMedicalScheme" } });

            Browser staff = Staff();
            staff.Get(page);
            staff.Click("btnNew");
            // The change of the scheme picklist is posted by itself before the save.
            staff.PostBack("Main_Who_Scheme", "", new Dictionary<string, string> { { "Main_Who_Scheme", "GE" + t } });
            staff.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Name", "Gus " + t } });
            // A scheme is stored by its code in surfaceFieldValueChar, not as a lookup recId.
            Assert.Equal("GE" + t, Db.Scalar("SELECT d.surfaceFieldValueChar FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId=d.surfaceFieldID JOIN pal_Surface s ON s.recId=f.surfaceId WHERE s.name=@0 AND f.surfaceFieldName='Main_Who_Scheme'", "People" + t));
            staff.Click("btnCancel");
            staff.PostBack(CanvasTests.RowLink(staff, "Gus " + t, "lnkEdit"));
            // On edit, the option whose value is the stored code is selected, labelled with the
            // scheme's name.
            Assert.Contains("selected=\"selected\" value=\"GE" + t + "\">Gems " + t + "<", staff.Html);
        }

        [Fact]
        public void WizardStepsThroughItsTabsAndFinishes()
        {
            string t = Tag();
            string page = SurfaceCanvas(t, true, 1);
            Browser b = Staff();
            b.Get(page);
            b.Click("btnNew");
            // On the first tab only Next is offered; the closing quote of the id rules out the
            // Finish button.
            Assert.Contains("btnNext", b.Html);
            Assert.DoesNotContain("btnFinish\"", b.Html);
            // Next goes to More, the last tab, where Finish and Previous appear.
            b.Click("btnNext", new Dictionary<string, string> { { "Main_Who_Name", "Cy " + t } });
            Assert.Contains("btnFinish", b.Html);
            Assert.Contains("btnPrevious", b.Html);
            // Previous goes back to Main, and Next again returns to the last tab.
            b.Click("btnPrevious");
            Assert.Contains("btnNext", b.Html);
            b.Click("btnNext");
            b.Click("btnFinish", new Dictionary<string, string> { { "More__Town", "Durban" } });
            // Finish shows the completion window, and the Town value from the last step is stored.
            Assert.Contains("modCompleteReg", b.Html);
            Assert.Equal("Durban", Db.Scalar("SELECT d.surfaceFieldValueChar FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId=d.surfaceFieldID JOIN pal_Surface s ON s.recId=f.surfaceId WHERE s.name=@0 AND f.surfaceFieldName='More__Town'", "People" + t));
        }

        [Fact]
        public void NotesOnAnItemAreAddedWithAFileEditedAndDeleted()
        {
            string t = Tag();
            string page = SurfaceCanvas(t, false, 1);
            Browser b = Staff();
            b.Get(page);
            b.Click("btnNew");
            b.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Name", "Di " + t } });
            object item = Db.Scalar("SELECT i.recId FROM pal_SurfaceItem i JOIN pal_Surface s ON s.recId=i.surfaceId WHERE s.name=@0", "People" + t);
            b.Click("btnCancel");
            // as the browser posts them: the item's form and the notes refresh inside their panels, never the one around the window
            b.Async("upSurfaceApp", CanvasTests.RowLink(b, "Di " + t, "lnkEdit"));
            Assert.Equal("Di " + t, b.Value("Main_Who_Name"));
            b.Async("upSurfaceApp", "btnCancel");
            b.Async("upSurfaceApp", CanvasTests.RowLink(b, "Di " + t, "btnNotes"));
            // Opening the notes sends a script that shows the notes window, and it lists the
            // item's creation note.
            Assert.Contains("$('#modNotes').modal();", b.Delta);
            Assert.Contains("Surface Item Created", b.Html);
            // The panel around the canvas surface must not be redrawn, or the open window would be
            // lost.
            Assert.DoesNotContain(b.Panels, p => p.EndsWith("_upCanvasSurface"));

            b.Async("upNotes", "btnNewNote");
            // Save posts the whole page for its file: the window opens again, and the page's start-up scripts run one after another
            b.Upload("notes$btnSave", new Dictionary<string, string> { { "notes$txtTitle", "Call " + t }, { "notes$txtCaption", "Phoned the client." }, { "notes$ddNoteType", "1" }, { "notes$chkActive", "on" } },
                "radUploadNotes", "letter & co.txt", System.Text.Encoding.UTF8.GetBytes("Dear client"));
            // After the full post, the page's start-up script shows the window around upNotes
            // again, then switches tabs.
            Assert.Matches("\\$\\('#[^']*upNotes'\\).closest\\('.modal'\\).modal\\('show'\\)", b.Html);
            Assert.Contains(".tab('show');", b.Html);
            object note = Db.Scalar("SELECT recId FROM pal_Note WHERE moduleId=2 AND entityId=@0 AND title=@1", item, "Call " + t);
            Assert.NotNull(note);
            // The attachment is filed under module 5 with the note's id, and its display is the
            // file name without ".txt".
            Assert.Equal("letter & co", Db.Scalar("SELECT display FROM pal_Attachment WHERE moduleId=5 AND entityId=@0", note));
            b.Async("upNotes", CanvasTests.RowLink(b, "Call " + t, "lnkAttachments"));
            // The search starts at the attachments window, so the name must be listed there.
            Assert.Contains("letter", b.Html.Substring(b.Html.IndexOf("id=\"modAttachments\"")));

            b.Async("upNotes", CanvasTests.RowLink(b, "Call " + t, "lnkEdit"));
            // The edit form links the file under its display, HTML-encoded.
            Assert.Contains(">letter &amp; co</a>", b.Html);
            // Only the caption is posted, and it replaces the caption of the same note.
            b.Click("notes$btnSave", new Dictionary<string, string> { { "notes$txtCaption", "Phoned twice." } });
            Assert.Equal("Phoned twice.", Db.Scalar("SELECT caption FROM pal_Note WHERE recId=@0", note));

            // the item's Files: a picture goes on a note of the item's history, in the note's folder, and is listed
            b.Async("upNotes", "btnAttachments");
            b.Async("noteAttachments$upAttachments", "noteAttachments$btnNewAttachment");
            // The attachment type is posted under the full nested name, with the notes control
            // prefix.
            b.Async("noteAttachments$upAttachments", "noteAttachments$ddAttachmentType", new Dictionary<string, string> { { "notes$noteAttachments$ddAttachmentType", "1" } });
            b.Upload("noteAttachments$btnSave", new Dictionary<string, string> { { "notes$noteAttachments$chkActive", "on" } }, "radImageUpload", "scan.png", MediaAndUsersTests.Png(500, 400));
            // A picture added from the item's Files goes on a new note titled "File(s) added" in
            // the item's history.
            object files = Db.Scalar("SELECT recId FROM pal_Note WHERE moduleId=2 AND entityId=@0 AND title='File(s) added'", item);
            Assert.NotNull(files);
            // The stored path joins the folder, "/image/" and the file name; the folder is "note/"
            // plus that note's id.
            string scan = (string)Db.Scalar("SELECT CONCAT(folderName, '/image/', fileName) FROM pal_Attachment WHERE moduleId=5 AND entityId=@0", files);
            Assert.StartsWith("note/" + files + "/image/", scan);
            // The picture was written under the web root's upload folder at that path.
            Assert.True(System.IO.File.Exists(MediaAndUsersTests.WebPath("upload", scan)));
            // The list shows the picture by its name without ".png".
            Assert.Contains("<td>scan</td>", b.Html);
            b.Async("noteAttachments$upAttachments", "noteAttachments$btnBackToNotes");

            b.Async("upNotes", CanvasTests.RowLink(b, "Call " + t, "lnkRemove"));
            // Removing a note redraws the notes panel alone and deletes the note row.
            Assert.DoesNotContain(b.Panels, p => p.EndsWith("_upCanvasSurface"));
            Assert.Null(Db.Scalar("SELECT recId FROM pal_Note WHERE recId=@0", note));
        }

        [Fact]
        public void DesignerExportsDataAndATemplateAndImportsRowsAsItems()
        {
            string t = Tag();
            string page = SurfaceCanvas(t, false, 1);
            Browser staff = Staff();
            staff.Get(page);
            staff.Click("btnNew");
            // One item with every grid field filled, so the export has a row to check.
            staff.Click("btnSave", new Dictionary<string, string> { { "Main_Who_Name", "Eve " + t }, { "Main_Who_Age", "50" }, { "Main_Who_Member", "on" }, { "Main_Who_Size", Size(t, "Small") } });

            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Surface.aspx");
            b.PostBack(CanvasTests.RowLink(b, "People " + t, "lnkEdit"));
            // The export answers with an Excel workbook instead of a page; its bytes are saved to
            // a temporary .xlsx file for reading.
            b.PostBack("lnkExport");
            Assert.StartsWith("Application/vnd.openxmlformats", b.ContentType, StringComparison.OrdinalIgnoreCase);
            string file = System.IO.Path.GetTempFileName() + ".xlsx";
            System.IO.File.WriteAllBytes(file, b.Body);
            System.Data.DataTable data = framework_library.utils.getDataTableFromExcel(file);
            // Column headers replace each underscore of the field name with "-:-", so
            // "Main_Who_Name" becomes "Main-:-Who-:-Name".
            Assert.Equal("Eve " + t, data.Rows[0]["Main-:-Who-:-Name"]);
            // A ticked checkbox exports as "1", and a picklist exports its display, not its id.
            Assert.Equal("1", data.Rows[0]["Main-:-Who-:-Member"]);
            Assert.Equal("Small", data.Rows[0]["Main-:-Who-:-Size"]);

            // The changed row is written back to the same path; the import below reads it as a new
            // item.
            data.Rows[0]["Main-:-Who-:-Name"] = "Fay " + t;
            data.Rows[0]["Main-:-Who-:-Size"] = "Large";
            System.IO.File.Delete(file);
            framework_library.utils.ExportDataTabletoExcel(data, file);
            // The last response was the workbook, not a page, so a fresh admin session opens the
            // surface again.
            b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Surface.aspx");
            b.PostBack(CanvasTests.RowLink(b, "People " + t, "lnkEdit"));
            b.PostBack("lnkExportTemplate");
            System.IO.File.WriteAllBytes(file + ".t.xlsx", b.Body);
            // The template has the columns and no rows.
            Assert.Equal(0, framework_library.utils.getDataTableFromExcel(file + ".t.xlsx").Rows.Count);

            b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Surface.aspx");
            b.Async("upSurface", CanvasTests.RowLink(b, "People " + t, "lnkEdit"));
            // The upload is posted as a full post whose event target is the upload link, with the
            // workbook attached as radDataUpload.
            b.Post(new Dictionary<string, string> { { "__EVENTTARGET", b.Target("lnkUpload") } }, Tuple.Create("radDataUpload", "people.xlsx", System.IO.File.ReadAllBytes(file)));
            Assert.Contains("Data imported sucessfully.", b.Html);
            staff.Get(page);
            // The imported row shows on the canvas page as a new item, and its picklist matched
            // the display "Large".
            Assert.Contains("Fay " + t, staff.Html);
            Assert.Contains(">Large<", staff.Html.Replace("Large</option>", ""));
        }
    }
}
