/*
 * Exercises the support desk, tasks and canvas pages end to end through the Browser helper,
 * checking rendered HTML, sent mail (Mail.To) and database rows (Db.Scalar). Each test first seeds
 * its own users, projects and canvases with xData.SaveTyped, using the "pal_" table prefix. It
 * then signs in and posts forms built by Form and Filter. Every name and email carries a fresh
 * Tag, so rows left by earlier runs never match a test's assertions. AddTask expects a page with
 * btnNew to be loaded already, and leaves the task form open until btnCancelTask is clicked.
 */
using System;
using System.Collections.Generic;
using framework_business;
using framework_library;
using Xunit;

namespace palette.tests
{
    /// <summary>the support desk and task pages, files and notes on tasks, and tasks logged on a snapshot of a page</summary>
    public class TaskTests
    {
        /// <summary>
        /// Returns the first 8 characters of a hyphen-free GUID, which are lowercase hex, so each
        /// call gives a suffix unlikely to repeat.
        /// </summary>
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Saves an active user of customer PALETTE-1 whose password is "pw" encrypted. The email
        /// is the lowercased name at palette.example, so tests sign in with user.email and "pw".
        /// </summary>
        private static oUser NewUser(string name, pNums.UserType type)
        {
            oUser user = new oUser { name = name, surname = "Tester", email = name.ToLower() + "@palette.example", customerCode = "PALETTE-1", isActive = true,
                userType = (int)type, password = new encryption("<encryption-key>").encryptValue("pw"), dateCreated = DateTime.Now };
            // The saved row's id is written back so callers can post it as a dropdown value, as
            // AddTask and Filter do.
            user.recId = xData.SaveTyped("recId", typeof(oUser), user, "pal_", true);
            return user;
        }

        /// <summary>a project of the install's customer; the task numbers take the first three letters of its name</summary>
        private static string NewProject(string name)
        {
            // The stored projectCode is upper-cased, but the task number follows the name's case.
            // Name "Xab12cd34" gets code "XAB12CD34", yet its tasks are numbered "Pal-Xab-1".
            string code = name.ToUpper();
            xData.SaveTyped("recId", typeof(oProject), new oProject { customerCode = "PALETTE-1", projectCode = code, name = name, isActive = true, dateCreated = DateTime.Now }, "pal_", true);
            return code;
        }

        /// <summary>
        /// Turns alternating name and value arguments into posted form fields. An odd count throws
        /// on pairs[i + 1], and a repeated name keeps its last value.
        /// </summary>
        private static Dictionary<string, string> Form(params string[] pairs)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return form;
        }

        /// <summary>New task, filled in and saved; the form stays open</summary>
        private static void AddTask(Browser b, string project, string name, oUser assignee)
        {
            // Only project, subject, description and assignee are posted. Asserting the
            // confirmation stops the test at once if the save fails.
            b.PostBack("btnNew");
            b.Click("btnSaveTask", Form("ddTaskProject", project, "txtTaskName", name, "txtTaskDescription", "About " + name, "ddTaskAssignee", assignee.recId.ToString()));
            Assert.Contains("The task has been saved.", b.Html);
        }

        private static Dictionary<string, string> Filter(string project, string assignee = "0", string type = "0", string status = "0", string initiator = "0")
        {
            // Every filter dropdown is posted on each postback, and "0" leaves that field
            // unrestricted. Filter(alpha) therefore lists alpha's tasks whoever is assigned.
            return Form("ddFilterProject", project, "ddFilterAssignee", assignee, "ddFilterInitiator", initiator, "ddFilterType", type, "ddFilterStatus", status);
        }

        [Fact]
        public void SupportDeskNumbersListsFiltersViewsEditsMailsAndLogsTasks()
        {
            string t = Tag();
            oUser me = NewUser("Ina" + t, pNums.UserType.Administrator), other = NewUser("Asa" + t, pNums.UserType.Manager);
            string alpha = NewProject("X" + t), beta = NewProject("Y" + t);
            // Belongs to project alpha but to another customer code, so the alpha filter must
            // still hide it.
            xData.SaveTyped("recId", typeof(oTask), new oTask { customerCode = "OTHER-1", projectCode = alpha, name = "Elsewhere " + t, createdDate = DateTime.Now }, "pal_", true);
            Browser b = AdminSignInTests.SignIn(me.email, "pw");
            b.Get("/Admin_Support.aspx");

            AddTask(b, alpha, "Printer " + t, other);
            // With t = "ab12cd34" the prefix is "Pal-Xab-". Numbers count up per project: alpha
            // gets 1 then 2, and beta starts again at 1.
            string number = "Pal-X" + t.Substring(0, 2) + "-";
            Assert.Equal(number + "1", b.Value("txtTaskNumber"));
            // Mail goes to the assignee with the subject and to the creator with the task number.
            Assert.NotNull(Mail.To(other.email, "Printer " + t));
            Assert.NotNull(Mail.To(me.email, number + "1"));
            b.Click("btnCancelTask");
            AddTask(b, alpha, "Scanner " + t, me);
            Assert.Equal(number + "2", b.Value("txtTaskNumber"));
            b.Click("btnCancelTask");
            AddTask(b, beta, "Screen " + t, me);
            Assert.Equal("Pal-Y" + t.Substring(0, 2) + "-1", b.Value("txtTaskNumber"));
            b.Click("btnCancelTask");

            b.PostBack("ddFilterProject", "", Filter(alpha));
            Assert.Contains("Printer " + t, b.Html);
            Assert.Contains("Scanner " + t, b.Html);
            Assert.DoesNotContain("Screen " + t, b.Html);
            Assert.DoesNotContain("Elsewhere " + t, b.Html);
            // Printer is assigned to other but was created by me. So the assignee filter keeps it,
            // while the initiator filter set to other drops it.
            b.PostBack("ddFilterAssignee", "", Filter(alpha, other.recId.ToString()));
            Assert.Contains("Printer " + t, b.Html);
            Assert.DoesNotContain("Scanner " + t, b.Html);
            b.PostBack("ddFilterInitiator", "", Filter(alpha, "0", "0", "0", other.recId.ToString()));
            Assert.DoesNotContain("Printer " + t, b.Html);
            // A new task is not of the FeatureDevelopment type, but its status is Open, so only
            // the status filter keeps it.
            b.PostBack("ddFilterType", "", Filter(alpha, "0", ((int)pNums.TaskType.FeatureDevelopment).ToString()));
            Assert.DoesNotContain("Printer " + t, b.Html);
            b.PostBack("ddFilterStatus", "", Filter(alpha, "0", "0", ((int)pNums.TaskStatus.Open).ToString()));
            Assert.Contains("Printer " + t, b.Html);

            // RowLink finds the lnkView button in the grid row that contains this text.
            b.PostBack(CanvasTests.RowLink(b, "Printer " + t, "lnkView"));
            Assert.Contains("About Printer " + t, b.Html);
            b.Click("btnEditTaskView");
            // Only the subject and status are posted. The other fields keep their loaded values,
            // and the status change mails the assignee with "In Progress".
            b.Click("btnSaveTask", Form("txtTaskName", "Printer jam " + t, "ddTaskStatus", ((int)pNums.TaskStatus.InProgress).ToString()));
            Assert.Contains("The task has been saved.", b.Html);
            Assert.NotNull(Mail.To(other.email, "In Progress"));
            int task = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_Task WHERE name=@0", "Printer jam " + t));
            // Each save adds a history row, so one add and one edit give "ADD,CHANGE" when ordered
            // by changeNum.
            Assert.Equal("ADD,CHANGE", Db.Scalar("SELECT GROUP_CONCAT(changeType ORDER BY changeNum) FROM pal_TaskHistory WHERE taskId=@0", task));

            // The log lists the change types along with the name of the user who made them.
            b.PostBack("btnfTaskLog");
            Assert.Contains("CHANGE", b.Html);
            Assert.Contains("ADD", b.Html);
            Assert.Contains("Ina" + t, b.Html);
        }

        [Fact]
        public void TaskTakesFilesAndNotesWithFilesSeenOnTheSupportDeskAndTheTasksPage()
        {
            string t = Tag();
            oUser me = NewUser("Ivo" + t, pNums.UserType.Administrator);
            string project = NewProject("Z" + t);
            Browser b = AdminSignInTests.SignIn(me.email, "pw");
            // Same add-and-view flow as the support desk, run on the tasks page.
            b.Get("/Admin_Tasks.aspx");
            AddTask(b, project, "Leak " + t, me);
            int task = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_Task WHERE name=@0", "Leak " + t));
            b.Click("btnCancelTask");
            b.PostBack("ddFilterProject", "", Filter(project));
            b.PostBack(CanvasTests.RowLink(b, "Leak " + t, "lnkView"));

            b.PostBack("btnvAddFile");
            // Uploads an 800 by 600 PNG through radUpload and closes the dialog. The link text is
            // the file name without its extension.
            b.Upload("btnCloseFileModal", new Dictionary<string, string>(), "radUpload", "pipe" + t + ".png", MediaAndUsersTests.Png(800, 600));
            Assert.Contains(">pipe" + t + "</a>", b.Html);
            // Task files are attachments with moduleId 19 on a task history row. An image is
            // stored under folderName/image/fileName, which the next line looks for on disk.
            string file = Db.Scalar("SELECT CONCAT(a.folderName,'/image/',a.fileName) FROM pal_Attachment a JOIN pal_TaskHistory h ON h.recId=a.entityId WHERE a.moduleId=19 AND h.taskId=@0", task).ToString();
            Assert.True(System.IO.File.Exists(MediaAndUsersTests.WebPath("upload", file)));
            byte[] pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");
            b.PostBack("btnvAddFile");
            b.Upload("btnCloseFileModal", new Dictionary<string, string>(), "radUpload", "invoice" + t + ".pdf", pdf);
            Browser doc = new Browser();
            // The document link must return the uploaded bytes unchanged. Images get a thumbnail,
            // while other files show the doc.png icon, which must be served as image/png.
            doc.Get(System.Text.RegularExpressions.Regex.Match(b.Html, "href='([^']*)'>invoice" + t + "</a>").Groups[1].Value);
            Assert.Equal(pdf, doc.Body);
            doc.Get(System.Text.RegularExpressions.Regex.Match(b.Html, "src=\"(/images/doc.png)\"").Groups[1].Value);
            Assert.Equal("image/png", doc.ContentType);

            b.PostBack("btnvAddNotes");
            // A note and its file are saved in one post. The ampersands show the text is
            // HTML-encoded exactly once.
            b.Upload("btnSaveNote", Form("txtNewNote", "Plumber & Sons booked " + t), "radUploadNotes", "quote & terms" + t + ".pdf", pdf);
            // the note's text and the file's name are shown as written
            Assert.Contains("Plumber &amp; Sons booked " + t, b.Html);
            Assert.Contains(">quote &amp; terms" + t + "</a>", b.Html);
            // Adding the note mails the assignee, here the same user, with the task subject.
            Assert.NotNull(Mail.To(me.email, "Leak " + t));

            // The files and notes added on the tasks page also appear on the support desk view.
            b.Get("/Admin_Support.aspx");
            b.PostBack("ddFilterProject", "", Filter(project));
            b.PostBack(CanvasTests.RowLink(b, "Leak " + t, "lnkView"));
            Assert.Contains(">pipe" + t + "</a>", b.Html);
            // the note's text and the file's name are shown as written
            Assert.Contains("Plumber &amp; Sons booked " + t, b.Html);
            Assert.Contains(">quote &amp; terms" + t + "</a>", b.Html);

            // A canvas page holding the Tasks module with sequence 1 shows the same filterable
            // task list.
            int canvas = xData.SaveTyped("recId", typeof(oCanvas), new oCanvas { name = "tasks~" + t, display = "Tasks " + t, isActive = true });
            xData.SaveTyped("recId", typeof(oCanvasMetaData), new oCanvasMetaData { canvasId = canvas, moduleId = (int)pNums.Module.Tasks, isActive = true, sequence = 1 });
            b.Get("/pages/tasks~" + t);
            b.PostBack("ddFilterProject", "", Filter(project));
            Assert.Contains("Leak " + t, b.Html);
        }

        [Fact]
        public void SupportDeskGivesACustomerWithoutAProjectProject1()
        {
            // Deactivates every project of PALETTE-1, so with none active the dropdown offers a
            // "Project 1" option.
            Db.Scalar("UPDATE pal_Project SET isActive=0 WHERE customerCode='PALETTE-1'");
            Browser b = AdminSignInTests.SignIn(NewUser("Pia" + Tag(), pNums.UserType.Administrator).email, "pw");
            b.Get("/Admin_Support.aspx");
            Assert.Contains(">Project 1</option>", b.Html);
        }

        [Fact]
        public void TaskFormNamesTheFieldsItsValidatorsFindEmpty()
        {
            Browser b = AdminSignInTests.SignIn(NewUser("Eli" + Tag(), pNums.UserType.Administrator).email, "pw");
            b.Get("/Admin_Tasks.aspx");
            b.PostBack("btnNew");
            // The subject is empty but a description is given. Only the subject validator's
            // message may appear.
            b.Click("btnSaveTask", Form("txtTaskName", "", "txtTaskDescription", "No subject"));
            Assert.Contains("Enter a subject.", b.Html);
            Assert.DoesNotContain("Enter a description.", b.Html);
        }

        /// <summary>what the page's CaptureSnapshot script sends: the picture as base64 PNG to the Canvas page method</summary>
        private static string SendSnapshot(string name, byte[] png)
        {
            // Posts JSON to the SaveOverlayToFile page method and returns the raw response body,
            // which callers check for "Done".
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                return client.UploadString(Browser.Site + "/Canvas.aspx/SaveOverlayToFile", "{\"overlay\":\"" + Convert.ToBase64String(png) + "\",\"filename\":\"" + name + "\"}");
            }
        }

        [Fact]
        public void AddTaskOnAPageSnapsItLogsTasksOnThePictureAndSwitchesVersions()
        {
            string t = Tag();
            oUser me = NewUser("Uma" + t, pNums.UserType.Administrator);
            int content = xData.SaveTyped("recId", typeof(oContent), new oContent { title = "Snap " + t, contentHTML = "<p>Body " + t + "</p>", isActive = true });
            int canvas = xData.SaveTyped("recId", typeof(oCanvas), new oCanvas { name = "snap~" + t, display = "Snap " + t, isActive = true, isPanelShown = true });
            // Module 1 with entityId places the content item on the canvas; its body is checked at
            // the end of the test.
            xData.SaveTyped("recId", typeof(oCanvasMetaData), new oCanvasMetaData { canvasId = canvas, moduleId = 1, entityId = content, isActive = true, sequence = 1 });
            Browser b = new Browser();
            b.Get("/home");
            // Signs in through the public home page form rather than the admin sign-in.
            b.Click("btnLogin", Form("txbLoginEmail", me.email, "txbLoginPassword", "pw"));
            b.Get("/pages/snap~" + t);

            b.PostBack("btnAddTask");
            // The snapshot file name is read from the CaptureSnapshot call that btnAddTask writes
            // into the page.
            string name = System.Text.RegularExpressions.Regex.Match(b.Html, "CaptureSnapshot\\('([^']+)'\\)").Groups[1].Value;
            Assert.Contains("Done", SendSnapshot(name, MediaAndUsersTests.Png(600, 400)));
            b.Get("/pages/overlay");
            // The first snapshot of canvas 42 would be stored as canvas42_v1.png under
            // /upload/tasks.
            Assert.Contains("/upload/tasks/canvas" + canvas + "_v1.png", b.Html);
            int v1 = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_TaskSnapshot WHERE canvasId=@0 AND version=1", canvas));

            string picture = b.Name("imgOverlay");
            // An image input posts the click point as name.x and name.y. The point 120,80 becomes
            // the new task's position on the picture.
            b.Post(Form(picture + ".x", "120", picture + ".y", "80"));
            // as the browser posts it: the task window refreshes inside itself and stays open over the picture
            b.Async("upTask", "btnSaveTask", Form("txtTaskName", "Logo " + t, "txtTaskDescription", "Logo too small"));
            Assert.DoesNotContain(b.Panels, id => id.EndsWith("_upCanvasTask"));
            Assert.Contains("The task has been saved.", b.Html);
            // Expects a row such as "42,7,120,80": canvas, snapshot version id and click position.
            Assert.Equal(canvas + "," + v1 + ",120,80", Db.Scalar("SELECT CONCAT_WS(',', canvasId, taskSnapshotId, taskSnapshotPosX, taskSnapshotPosY) FROM pal_Task WHERE name=@0", "Logo " + t));
            int task = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_Task WHERE name=@0", "Logo " + t));

            b.Click("btnCancelTask");
            Assert.EndsWith("/pages/overlay", b.Url);
            // Each task logged on the shown version gets a btnDivTask marker button that opens it.
            b.PostBack("btnDivTask" + task);
            Assert.Contains("Logo too small", b.Html);

            // A new version v2 starts without tasks. Picking v1 from ddSnapshotVersions brings the
            // marker back.
            b.Click("btnNewSnapshot");
            Assert.Contains("snap~" + t + " - v2", b.Html);
            Assert.DoesNotContain("btnDivTask" + task, b.Html);
            b.PostBack("ddSnapshotVersions", "", Form("ddSnapshotVersions", v1.ToString()));
            Assert.Contains("btnDivTask" + task, b.Html);

            b.Click("btnClose");
            Assert.EndsWith("/pages/snap~" + t, b.Url);

            // the support desk and the tasks page list the task and show it on its snapshot with its name as written
            Db.Scalar("UPDATE pal_Task SET name=@0 WHERE recId=@1", "Logo & icon " + t, task);
            foreach (string desk in new[] { "/Admin_Support.aspx", "/Admin_Tasks.aspx" })
            {
                b.Get(desk);
                // The grid cell encodes the name once.
                Assert.Contains("<td>Logo &amp; icon " + t + "</td>", b.Html);
                b.PostBack(CanvasTests.RowLink(b, "icon " + t, "lnkView"));
                b.PostBack("btnvTaskSnapshot");
                // On the snapshot view the subject is markup held inside the page, so it is
                // encoded twice: "&" shows as "&amp;amp;" and "</b>" as "&lt;/b>".
                Assert.Contains("Subject:&lt;/b> Logo &amp;amp; icon " + t, b.Html);
            }
            b.Get("/pages/snap~" + t);
            Assert.Contains("Body " + t, b.Html);

            Browser home = new Browser();
            home.Get("/home");
            // A Practice_Manager on the home page gets a temporary "canvas-1_tmp" snapshot name.
            // The html2canvas script that CaptureSnapshot relies on must be served with status
            // 200.
            home.Click("btnLogin", Form("txbLoginEmail", NewUser("Pam" + t, pNums.UserType.Practice_Manager).email, "txbLoginPassword", "pw"));
            home.PostBack("btnAddTask");
            Assert.Contains("CaptureSnapshot('canvas-1_tmp", home.Html);
            home.Get("/lib/node_modules/html2canvas/dist/html2canvas.min.js");
            Assert.Equal(200, home.Status);
        }
    }
}
