/*
 * Builds the admin navigation bar as an HTML string and shows it in a label on the first request.
 * It reads the logged-in user from session "admin", works out the current page from its
 * app-relative path to mark a menu item active, and loads the active modules. It places them in a
 * Modules dropdown or a Debtors dropdown depending on whether the module's path contains
 * "Debtors". Which module links appear depends on the user's recId and comma-separated modules
 * list, and the Setup item appears only for users flagged isSetup.
 */
using System;
using System.Collections;
using System.Text;
using System.Reflection;
using System.Web.UI;

using framework_library;
using framework_business;

/// <summary>
/// this class is responsible for rendering the pallette admin menu
/// </summary>
public partial class controls_admin_menu : System.Web.UI.UserControl
{
    /* menu rendering ------------------------ */
    private string BuildMenuNav()
    {
        string _html = string.Empty;
        StringBuilder _menu = new StringBuilder();


        try
        {
            if (utils.verifySession("admin"))
            {
                oUser _user = (oUser)Session["admin"];
                // Each entry is trimmed and parsed later; entries that are not numeric parse to 0
                // and match nothing.
                string[] _access = _user.modules.Split(char.Parse(","));

                string currentMenu = string.Empty;

                // Matching is case-insensitive. Any other page counts as "module", unless its path
                // contains "debtors": for example "~/Admin_Debtors_List.aspx" lowercases to a path
                // containing "debtors" and selects the Debtors dropdown.
                switch (this.Page.AppRelativeVirtualPath.ToLower())
                {
                    case "~/admin.aspx":
                        currentMenu = "admin";
                        break;
                    case "~/admin_canvas.aspx":
                        currentMenu = "canvas";
                        break;                        
                    case "~/admin_support.aspx":
                        currentMenu = "support";
                        break;
                    case "~/admin_setup.aspx":
                        currentMenu = "setup";
                        break;
                    default:
                        currentMenu = "module";
                        if (this.Page.AppRelativeVirtualPath.ToLower().Contains("debtors")) currentMenu = "debtors";
                        break;
                }

                _menu.Append("<ul class=\"nav navbar-nav\">");

                if (currentMenu == "admin")
                    _menu.Append("<li class=\"active\">");
                else
                    _menu.Append("<li>");

                _menu.Append("<a href=\"Admin.aspx\"><span class=\"glyphicon glyphicon-dashboard\"></span> Dashboard</a>");
                _menu.Append("</li>");

                if (currentMenu == "canvas")
                    _menu.Append("<li class=\"active\">");
                else
                    _menu.Append("<li>");
                _menu.Append("<a href=\"Admin_Canvas.aspx\"><span class=\"glyphicon glyphicon-duplicate\"></span> Pages</a>");
                _menu.Append("</li>");


                if (currentMenu == "module")
                    _menu.Append("<li class=\"dropdown active\">");
                else
                    _menu.Append("<li class=\"dropdown\">");

                _menu.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-expanded=\"false\"><span class=\"glyphicon glyphicon-tasks\"></span> Modules <span class=\"caret\"></span></a>");
                _menu.Append("<ul class=\"dropdown-menu\" role=\"menu\">");

                ArrayList _modules = new ArrayList();
                int count = 0;
                // One query, for active modules in sequence order, feeds both dropdowns.
                _modules = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "isActive", "1", "sequence", "pal_", false);

                foreach (oModule _mod in _modules)
                {
                    // The general dropdown skips the Debtors module record and any module whose
                    // path contains "Debtors". This Contains check is case-sensitive.
                    if (_mod.recId != ((int)pNums.Module.Debtors) && (_mod.path.Contains("Debtors") == false))
                    {
                        count++;

                        // Users with a positive recId get a link only for module ids in their
                        // access list. recId -1 gets every module. Any other recId gets no links,
                        // but count and dividers still advance.
                        if (_user.recId > 0)
                        {
                            foreach (string _id in _access)
                            {
                                int _accessId = 0;
                                int.TryParse(_id.Trim(), out _accessId);

                                if (_accessId > 0 && _accessId == _mod.recId)
                                    _menu.Append("<li><a href=\"" + _mod.path + "\">" + _mod.module + "</a></li>");
                            }
                        }
                        else if (_user.recId == -1)
                            _menu.Append("<li><a href=\"" + _mod.path + "\">" + _mod.module + "</a></li>");

                        // A divider follows each counted module unless count equals the total
                        // number of active modules loaded.
                        if (count != _modules.Count)
                            _menu.Append("<li class=\"divider\"></li>");
                    }
                }
                _menu.Append("</ul>");
                _menu.Append("</li>");

                if (currentMenu == "debtors")
                    _menu.Append("<li class=\"dropdown active\">");
                else
                    _menu.Append("<li class=\"dropdown\">");

                _menu.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-expanded=\"false\"><span class=\"glyphicon glyphicon-credit-card\"></span> Debtors <span class=\"caret\"></span></a>");
                _menu.Append("<ul class=\"dropdown-menu\" role=\"menu\">");

                count = 0;

                foreach (oModule _mod in _modules)
                {
                    // Same rules as the Modules dropdown, but only for modules whose path contains
                    // "Debtors", still skipping the Debtors module record.
                    if (_mod.recId != ((int)pNums.Module.Debtors) && (_mod.path.Contains("Debtors") == true))
                    {
                        count++;

                        if (_user.recId > 0)
                        {
                            foreach (string _id in _access)
                            {
                                int _accessId = 0;
                                int.TryParse(_id.Trim(), out _accessId);

                                if (_accessId > 0 && _accessId == _mod.recId)
                                    _menu.Append("<li><a href=\"" + _mod.path + "\">" + _mod.module + "</a></li>");
                            }
                        }
                        else if (_user.recId == -1)
                            _menu.Append("<li><a href=\"" + _mod.path + "\">" + _mod.module + "</a></li>");

                        if (count != _modules.Count)
                            _menu.Append("<li class=\"divider\"></li>");
                    }
                }

                _menu.Append("</ul>");
                _menu.Append("</li>");


                if (currentMenu == "support")
                    _menu.Append("<li class=\"active\">");
                else
                    _menu.Append("<li>");

                _menu.Append("<a href=\"Admin_Support.aspx\"><span class=\"glyphicon glyphicon-question-sign\"></span> Support</a>");
                _menu.Append("</li>");

                // Only users with isSetup true see the Setup link.
                if (_user.isSetup == true)
                {
                    if (currentMenu == "setup")
                        _menu.Append("<li class=\"active\">");
                    else
                        _menu.Append("<li>");

                    _menu.Append("<a href=\"Admin_Setup.aspx\"><span class=\"glyphicon glyphicon-cog\"></span> Setup</a>");
                    _menu.Append("</li>");
                }
                _menu.Append("</ul>");
                _html = _menu.ToString();
            }
            else
                Response.Redirect("/admin", false);
        }
        catch (Exception ex)
        {
            // On error the exception is logged and the method returns whatever _html held, which
            // is empty unless the menu was fully built.
            exception.HandleException("Pallette menu:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
        }
        return _html;
    }

    /* events ------------------------ */
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The menu is built only on the first request. On postbacks the setLoadOptions startup
            // script is registered instead.
            if (!Page.IsPostBack)
                lblPalletteMenu.Text = BuildMenuNav();
            else
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("Pallette menu:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
        }
    }
}
