using System.IO;
using System.Web.Hosting;

namespace framework_business
{
    /// <summary>writes the control of a surface from the surface template</summary>
    public static partial class surfaceHandler
    {
        public static bool BuildSurfaceAppTemplate(oSurface surface, string template, string folder, bool overwrite)
        {
            return compositeHandler.WriteTemplate(surface, File.ReadAllText(HostingEnvironment.MapPath(template)), folder + surface.name + ".ascx", overwrite);
        }
    }
}
