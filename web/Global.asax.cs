/*
 * at application start the shared route table is filled with friendly URLs, each mapped to an
 * .aspx page, some capturing one path segment as a route value the page reads.
 */
using System;
using System.Web;
using System.Web.Routing;

namespace ASP
{
    /// <summary>
    /// the application: the site's routes
    /// </summary>
    public class global_asax : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            RegisterRoutes(RouteTable.Routes);
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.MapPageRoute("home", "home", "~/Default.aspx");
            routes.MapPageRoute("error", "error", "~/Error.aspx");
            routes.MapPageRoute("admin", "admin", "~/Admin_SignIn.aspx");
            // pages/about gives the Canvas page a canvas-title value of "about".
            routes.MapPageRoute("canvas", "pages/{canvas-title}", "~/Canvas.aspx");
            // category and product share Products.aspx; the page tells them apart by which route
            // value, product-category or product-name, is set.
            routes.MapPageRoute("category", "products/{product-category}", "~/Products.aspx");
            routes.MapPageRoute("product", "product/{product-name}", "~/Products.aspx");
            routes.MapPageRoute("cart", "my-cart", "~/Cart.aspx");
            routes.MapPageRoute("search", "search", "~/Search.aspx");
            routes.MapPageRoute("reset", "reset", "~/Reset.aspx");
        }
    }
}

/// <summary>the class Global.asax names: Mono will not take its own generated name ASP.global_asax</summary>
public class Global : ASP.global_asax { }
