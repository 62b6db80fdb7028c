/*
 * Drives the canvas admin screens and the public canvas pages through Browser against the running
 * site, seeding content rows with xData and checking results in both the returned HTML and the
 * database. NewCanvas signs in, opens the new-canvas form and saves it with the given fields,
 * returning the browser on the save result so a test can go on from there. RowLink finds a list
 * row's LinkButton target for PostBack to click. Each test tags its names with a fresh fragment so
 * lookups by display name match only that run's rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using framework_business;
using Xunit;

namespace palette.tests
{
    public class CanvasTests
    {
        /// <summary>
        /// Eight hex digits of a new GUID, e.g. "3f9a0c1d", appended to every name the test
        /// creates.
        /// </summary>
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>the postback target of the LinkButton of a list row whose text holds the given text</summary>
        public static string RowLink(Browser b, string rowText, string link)
        {
            // Singleline lets ".*?" cross the line breaks inside a row, and the first row
            // containing rowText wins, so rowText must be unique in the list.
            foreach (Match row in Regex.Matches(b.Html, "<tr>.*?</tr>", RegexOptions.Singleline))
                if (row.Value.Contains(rowText))
                    return Regex.Match(row.Value, "__doPostBack\\(&#39;([^&]*" + link + ")&#39;").Groups[1].Value;
            throw new Exception("no row " + rowText);
        }

        private static Browser NewCanvas(string name, Dictionary<string, string> fields)
        {
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get("/Admin_Canvas.aspx");
            b.Click("btnNewCanvas");
            fields["txtName"] = name;
            // A chosen type is first posted back through the dropdown, carrying the same fields,
            // so the form is rendered for that type before Save posts them again.
            if (fields.ContainsKey("ddCanvasType")) b.PostBack("ddCanvasType", "", fields);
            b.Click("btnSave", fields);
            return b;
        }

        [Fact]
        public void AdminCanvasAddsDrillsEditsDeletesAndBuildsComposites()
        {
            string t = Tag();
            int content = xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Page " + t, contentHTML = "<p>Body " + t + "</p>", isActive = true });
            Browser b = NewCanvas("Parent " + t, new Dictionary<string, string> { { "ddCanvasType", "1" }, { "ddContentPages", content.ToString() }, { "txtSeoTitle", "Seo " + t } });
            Assert.Contains("your canvas was created successfully.", b.Html);
            // The display keeps the spaces while the stored name swaps them for "~": "Parent
            // 3f9a0c1d" becomes "Parent~3f9a0c1d", the form the /pages/ addresses use in lower
            // case.
            oCanvas parent = (oCanvas)xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "display", "Parent " + t)[0];
            Assert.Equal("Parent~" + t, parent.name);
            // The metadata row ties the canvas to the chosen content page: module 1, and the
            // content's recId as the entity.
            oCanvasMetaData meta = (oCanvasMetaData)xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId", parent.recId.ToString())[0];
            Assert.Equal(1, meta.moduleId);
            Assert.Equal(content, meta.entityId);

            b = NewCanvas("Child " + t, new Dictionary<string, string> { { "ddCanvasType", "19" }, { "ddParent", parent.recId.ToString() } });
            Assert.Contains("your canvas was created successfully.", b.Html);
            // After Cancel the list does not show the child; lnkChildren drills into the parent's
            // children and lnkParent climbs back.
            b.Click("btnCancel");
            Assert.DoesNotContain("Child " + t, b.Html);
            b.PostBack(RowLink(b, "Parent " + t, "lnkChildren"));
            Assert.Contains("Child " + t, b.Html);
            b.PostBack(RowLink(b, "Child " + t, "lnkParent"));
            Assert.Contains("Parent " + t, b.Html);

            b.PostBack(RowLink(b, "Parent " + t, "lnkEdit"));
            Assert.Equal("Parent " + t, b.Value("txtName"));
            // Click posts every value the edit form holds, overriding only the SEO title, which is
            // then read straight from pal_Canvas.
            b.Click("btnSave", new Dictionary<string, string> { { "txtSeoTitle", "Better " + t } });
            Assert.Contains("your changes were updated successfully.", b.Html);
            Assert.Equal("Better " + t, Db.Scalar("SELECT seoTitle FROM pal_Canvas WHERE recId=@0", parent.recId));

            b = NewCanvas("Group " + t, new Dictionary<string, string> { { "chkIsComposite", "on" } });
            // A composite canvas writes a control file named after the canvas name, resolved two
            // levels above Mail.Folder.
            Assert.True(File.Exists(Path.Combine(Mail.Folder, "..", "..", "controls", "composite", "Group~" + t + ".ascx")));

            b.Click("btnCancel");
            b.PostBack(RowLink(b, "Group " + t, "lnkRemove"));
            Assert.Contains("the selected canvas was deleted successfully.", b.Html);
            Assert.False(xData.VerifyExists("recId", typeof(oCanvas), "display", "Group " + t, "", "pal_"));
        }

        /// <summary>the composite controls that canvases generate are output, git-ignored: the repository holds only the template and its code-behind</summary>
        [Fact]
        public void RepositoryHoldsOnlyTheCompositeTemplate()
        {
            // Runs git in the web folder, so git must be on the PATH there.
            System.Diagnostics.ProcessStartInfo git = new System.Diagnostics.ProcessStartInfo("git", "ls-files controls/composite")
                { WorkingDirectory = MediaAndUsersTests.WebPath(""), RedirectStandardOutput = true, UseShellExecute = false };
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(git))
                Assert.Equal("controls/composite/composite.ascx\ncontrols/composite/composite.ascx.cs", p.StandardOutput.ReadToEnd().Trim());
        }

        [Fact]
        public void CanvasPageShowsContentWithSeoAndSendsUnknownNamesHome()
        {
            string t = Tag();
            int content = xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Page " + t, contentHTML = "<p>Body " + t + "</p>", isActive = true });
            NewCanvas("Show " + t, new Dictionary<string, string> { { "ddCanvasType", "1" }, { "ddContentPages", content.ToString() }, { "txtSeoTitle", "Seo " + t }, { "txtSeoKeywords", "kw" + t } });

            // A new Browser has no cookies, so the page is fetched signed out.
            Browser b = new Browser();
            b.Get("/pages/show~" + t);
            Assert.Contains("Body " + t, b.Html);
            // Normalises line ends first: "\n" becomes "\r\n", and a "\r\n" that became "\r\r\n"
            // collapses back, so LF and CRLF pages compare alike.
            Assert.Contains("<title>\r\n\tSeo " + t, b.Html.Replace("\n", "\r\n").Replace("\r\r", "\r"));
            Assert.Contains("content=\"kw" + t + "\"", b.Html);

            b.Get("/pages/nothing~" + t);
            // Browser follows up to ten redirects, and Url holds the address of the final page.
            Assert.EndsWith("/home", b.Url);
        }

        [Fact]
        public void CompositeCanvasShowsItsChildren()
        {
            string t = Tag();
            int content = xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Part " + t, contentHTML = "<p>Part body " + t + "</p>", isActive = true });
            NewCanvas("Whole " + t, new Dictionary<string, string> { { "chkIsComposite", "on" } });
            oCanvas whole = (oCanvas)xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "display", "Whole " + t)[0];
            // Both parts name the composite as their parent, so its page is expected to render
            // both.
            NewCanvas("Part " + t, new Dictionary<string, string> { { "ddCanvasType", "1" }, { "ddContentPages", content.ToString() }, { "ddParent", whole.recId.ToString() } });
            xData.SaveTyped("recId", typeof(oFAQ), new oFAQ { question = "Why " + t + "?", answer = "Because.", isActive = true });
            NewCanvas("Faq " + t, new Dictionary<string, string> { { "ddCanvasType", "19" }, { "ddParent", whole.recId.ToString() } });

            Browser b = new Browser();
            b.Get("/pages/whole~" + t);
            Assert.Contains("Part body " + t, b.Html);
            Assert.Contains("Why " + t + "?", b.Html);
        }
    }
}
