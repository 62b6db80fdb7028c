/*
 * Drives the content, template and FAQ admin pages through a Browser signed in by
 * AdminSignInTests.SetupAdmin. It checks each page's success and refusal messages and, where a
 * message alone proves little, reads the stored row with Db.Scalar. Every test tags its names with
 * a fresh Tag, so rows left by earlier runs do not trip the duplicate-name checks. Each test
 * returns to the list, by btnCancel or a fresh Get, before looking up a row's edit or remove link
 * with CanvasTests.RowLink. The FAQ test also builds a canvas page, to see the public side of the
 * questions it saved.
 */
using System;
using System.Collections.Generic;
using framework_business;
using Xunit;

namespace palette.tests
{
    /// <summary>the list-and-form admin controls of content, templates and FAQ</summary>
    public class ContentTests
    {
        /// <summary>
        /// Eight hex characters of a new Guid, which keep one run's rows apart from others in the
        /// shared database.
        /// </summary>
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        [Fact]
        public void AdminContentAddsEditsInTheEditorLoadsATemplateAndDeletes()
        {
            string t = Tag();
            // The template is written straight through xData, so the editor has a record to load;
            // its id is what the dropdown posts back below.
            int template = xData.SaveTyped("recId", typeof(oTemplate), new oTemplate { templateTypeId = 2, templateName = "Layout " + t, templateContent = "<h1>Layout " + t + "</h1>" });
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Content.aspx");
            b.Click("btnNewContent");
            b.Click("btnSave", new Dictionary<string, string> { { "txtTitle", "About " + t }, { "chkActive", "on" }, { "edContent", "<p>First " + t + "</p>" } });
            Assert.Contains("your Content Page was created successfully.", b.Html);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "About " + t, "lnkEdit"));
            // The editor renders its HTML encoded, so the search is for the escaped form of the
            // first content.
            Assert.Contains("&lt;p&gt;First " + t, b.Html);
            // Changing ddTemplates to the new template's id posts back and replaces the editor
            // text with that template's markup, which the next assertion finds escaped.
            b.PostBack("ddTemplates", "", new Dictionary<string, string> { { "ddTemplates", template.ToString() } });
            Assert.Contains("&lt;h1&gt;Layout " + t, b.Html);
            b.Click("btnSave", new Dictionary<string, string> { { "edContent", "<p>Second " + t + "</p>" } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            // A second save with no new fields must leave contentHTML exactly as last posted, so
            // the check compares the raw markup and would fail if the round trip through the
            // encoded editor altered it.
            b.Click("btnSave");
            Assert.Equal("<p>Second " + t + "</p>", Db.Scalar("SELECT contentHTML FROM pal_Content WHERE title=@0", "About " + t));

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "About " + t, "lnkRemove"));
            Assert.Contains("the selected Content was deleted successfully.", b.Html);
        }

        [Fact]
        public void AdminTemplatesAddEditDeleteAndRefuseADuplicateName()
        {
            string t = Tag();
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Templates.aspx");
            b.PostBack("btnNewTemplate");
            // The same form is posted twice, so the second save meets the name it has just created
            // and must be refused.
            Dictionary<string, string> form = new Dictionary<string, string> { { "txtTemplateName", "Invoice " + t }, { "ddTemplateTypes", "5" }, { "edTemplate", "<p>{name}</p>" } };
            b.Click("btnSave", form);
            Assert.Contains("your Template was created successfully.", b.Html);
            // Type 5 chosen in the dropdown is stored as the row's templateTypeId.
            Assert.Equal(5, Convert.ToInt32(Db.Scalar("SELECT templateTypeId FROM pal_Template WHERE templateName=@0", "Invoice " + t)));

            b.Click("btnCancel");
            b.PostBack("btnNewTemplate");
            b.Click("btnSave", form);
            Assert.Contains("A Template with this name already exists on the system", b.Html);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Invoice " + t, "lnkEdit"));
            b.Click("btnSave", new Dictionary<string, string> { { "edTemplate", "<p>{surname}</p>" } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            Assert.Equal("<p>{surname}</p>", Db.Scalar("SELECT templateContent FROM pal_Template WHERE templateName=@0", "Invoice " + t));

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Invoice " + t, "lnkRemove"));
            Assert.Contains("the selected Template was deleted successfully.", b.Html);
        }

        [Fact]
        public void AdminFaqAddsEditsDeletesAndTheModuleShowsActiveQuestions()
        {
            string t = Tag();
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_FAQ.aspx");
            b.Click("btnNewQuestion");
            b.Click("btnSave", new Dictionary<string, string> { { "txtQuestion", "Open " + t + "?" }, { "txtAnswer", "Daily." }, { "chkActive", "on" } });
            Assert.Contains("your FAQ was created successfully.", b.Html);
            b.Click("btnCancel");
            b.Click("btnNewQuestion");
            // chkActive is left out, as an unticked box is not posted, so this question is saved
            // inactive and must stay off the public page.
            b.Click("btnSave", new Dictionary<string, string> { { "txtQuestion", "Hidden " + t + "?" }, { "txtAnswer", "No." } });
            b.Click("btnCancel");
            b.Click("btnNewQuestion");
            // Same question with a different answer; the duplicate check goes by the question
            // alone.
            b.Click("btnSave", new Dictionary<string, string> { { "txtQuestion", "Open " + t + "?" }, { "txtAnswer", "Again." } });
            Assert.Contains("A FAQ with this question already exists on the system", b.Html);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, "Open " + t, "lnkEdit"));
            b.Click("btnSave", new Dictionary<string, string> { { "txtAnswer", "Weekdays." } });
            Assert.Contains("your changes were updated successfully.", b.Html);

            b.Get("/Admin_Canvas.aspx");
            b.Click("btnNewCanvas");
            // Canvas type 19 is posted back first so the form shows that type's fields before the
            // save. The page is then served under its name in lower case with the space turned
            // into a tilde, e.g. "Help ab12cd34" becomes /pages/help~ab12cd34.
            Dictionary<string, string> canvas = new Dictionary<string, string> { { "txtName", "Help " + t }, { "ddCanvasType", "19" } };
            b.PostBack("ddCanvasType", "", canvas);
            b.Click("btnSave", canvas);
            b.Get("/pages/help~" + t);
            // The public page must list the active question with its edited answer and leave out
            // the inactive one.
            Assert.Contains("Open " + t + "?", b.Html);
            Assert.Contains("Weekdays.", b.Html);
            Assert.DoesNotContain("Hidden " + t, b.Html);

            b.Get("/Admin_FAQ.aspx");
            b.PostBack(CanvasTests.RowLink(b, "Hidden " + t, "lnkRemove"));
            Assert.Contains("the selected FAQ was deleted successfully.", b.Html);
        }
    }
}
