using System.IO;
using System.Web.Hosting;
using framework_library;

namespace framework_business
{
    /// <summary>writes the control of a composite canvas from the composite template</summary>
    public static class compositeHandler
    {
        public static bool BuildCompositeTemplate(oComposite composite, string template, string folder, bool overwrite)
        {
            return WriteTemplate(composite, File.ReadAllText(HostingEnvironment.MapPath(template)), folder + composite.name + ".ascx", overwrite);
        }

        /// <summary>
        /// writes the markup, with the object's {field} codes filled, to the virtual path; an unchanged file is not written again,
        /// so that the site does not recompile it
        /// </summary>
        public static bool WriteTemplate(object fields, string markup, string target, bool overwrite)
        {
            string path = HostingEnvironment.MapPath(target);
            utils.MergeHTMData(ref markup, utils.BuildFieldCodeList(fields, false));
            if (File.Exists(path) && (!overwrite || File.ReadAllText(path) == markup))
                return true;
            File.WriteAllText(path, markup);
            return true;
        }
    }
}
