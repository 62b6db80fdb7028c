/*
 * Renders the active FAQ entries as a Bootstrap-style accordion inside the accordion control. On
 * the first request Page_Load calls BindQuestions, which fetches oFAQ records through xData and
 * numbers them from 1. It then joins one panel per record from BuildFAQ into a single HTML string
 * assigned to accordion.InnerHtml. Any failure is logged and the user is sent to the error page.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Text;
using System.Reflection;
using System.Web.SessionState;
using framework_business;
using framework_library;

public partial class controls_module_faq : System.Web.UI.UserControl
{
    /// <summary>
    /// The sequence number ties each heading to its collapsible body through matching ids, e.g. 3
    /// gives heading3 and collapse3.
    /// </summary>
    private string BuildFAQ(string question, string answer, int sequence)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("<div class=\"panel panel-default\">");
        sb.Append("<div class=\"panel-heading\" role=\"tab\" id=\"heading" + sequence + "\">");
        sb.Append("<h4 class=\"panel-title\">" + question);
        sb.Append("<a role=\"button\" data-toggle=\"collapse\" class=\"pull-right\" data-parent=\"#accordion\"");
        // Only the first panel starts expanded: sequence 1 gets aria-expanded true here and the
        // extra "in" class further down.
        if (sequence == 1) sb.Append("href=\"#collapse" + sequence + "\" aria-expanded=\"true\" aria-controls=\"collapse" + sequence + "\">");
        else sb.Append("href=\"#collapse" + sequence + "\" aria-expanded=\"false\" aria-controls=\"collapse" + sequence + "\">");
        sb.Append("<span class=\"glyphicon glyphicon-resize-vertical\" aria-hidden=\"true\"></span>");
        sb.Append("</a>");
        sb.Append("</h4>");
        sb.Append("</div>");
        if (sequence == 1) sb.Append("<div id=\"collapse" + sequence + "\" class=\"panel-collapse collapse in\" role=\"tabpanel\" aria-labelledby=\"heading" + sequence + "\">");
        else sb.Append("<div id=\"collapse" + sequence + "\" class=\"panel-collapse collapse\" role=\"tabpanel\" aria-labelledby=\"heading" + sequence + "\">");
        sb.Append("<div class=\"panel-body\">");
        sb.Append(answer);
        sb.Append("</div>");
        sb.Append("</div>");
        sb.Append("</div>");
        return sb.ToString();
    }
    private void BindQuestions()
    {
        try
        {
            int c = 0;
            StringBuilder stringHTML = new StringBuilder();
            // The criteria pair passed is the isActive field with the value "1".
            var o = xData.GetTypedByCriteriaSpecific("recId", typeof(oFAQ), "isActive", "1", "", "pal_", false);
            foreach (oFAQ faq in o)
            {
                // The counter starts at 1, so the first record is the one shown expanded.
                c = c + 1;
                stringHTML.Append(BuildFAQ(faq.question, faq.answer, c));
            }
            accordion.InnerHtml = stringHTML.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("faq:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            // Passing false lets the request finish rather than aborting it, so no
            // ThreadAbortException is raised inside this catch.
            Response.Redirect("/error", false);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            BindQuestions();
        }
    }
}
