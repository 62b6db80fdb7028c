/*
 * Page with an empty load handler, so it adds no server-side behavior.
 */
using System;
using System.Security.Principal;
using framework_library;

public class Admin_Calendar : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }//method
}//class
