public partial class controls_module_taskOverlay
{
    protected global::System.Web.UI.WebControls.ImageButton imgOverlay;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divOverlayColour;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divOverlayWrapper1;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divOverlayImg;
    protected global::System.Web.UI.WebControls.DropDownList ddCustomerCode;
    protected global::System.Web.UI.WebControls.DropDownList ddSnapshotVersions;
}
