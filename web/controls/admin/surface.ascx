<%@ Control Language="C#" Inherits="controls_admin_surface" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Register Src="~/controls/admin/surfaceLookups.ascx" TagName="surfaceLookups" TagPrefix="uc" %>
<%@ Register Src="~/controls/admin/surfaceLookupCategories.ascx" TagName="surfaceLookupCategories" TagPrefix="uc" %>
<%@ Register Src="~/controls/admin/surfaceGrids.ascx" TagName="surfaceGrids" TagPrefix="uc" %>
<%-- the list and the surface's form are two panels side by side: Mono drops a nested panel that refreshes without its parent
     (and lists one in a hidden Panel that the page lacks), so each refreshes when the other's buttons change it --%>
<asp:UpdatePanel ID="upSurface" runat="server" UpdateMode="Conditional">
<Triggers><asp:AsyncPostBackTrigger ControlID="btnSave" /><asp:AsyncPostBackTrigger ControlID="btnCancel" /></Triggers>
<ContentTemplate>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlSurfaceList" runat="server">
    <asp:LinkButton ID="btnNewSurface" runat="server" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewSurface_Click">New surface</asp:LinkButton>
    <table class="table">
        <asp:Repeater ID="rptSurfaceList" runat="server"><ItemTemplate>
            <tr><td><%# Eval("surface") %></td><td><%# Eval("name") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdatePanel ID="upSurfaceFields" runat="server" UpdateMode="Conditional">
<Triggers>
    <asp:AsyncPostBackTrigger ControlID="rptSurfaceList" />
    <asp:PostBackTrigger ControlID="lnkExportTemplate" /><asp:PostBackTrigger ControlID="lnkExport" /><asp:PostBackTrigger ControlID="lnkUpload" />
</Triggers>
<ContentTemplate>
<asp:Panel ID="pnlSurfaceApp" runat="server" Visible="false">
    <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="surface" />
    <input type="text" id="txtSurface" runat="server" class="form-control" placeholder="Surface name" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtSurface" ErrorMessage="Enter a name" ValidationGroup="surface" Display="None" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" /> <asp:CheckBox ID="chkModal" runat="server" Text="Modal" />
    <asp:CheckBox ID="chkPublished" runat="server" Text="Published" /> <asp:CheckBox ID="chkDefaultToForm" runat="server" Text="Open on the form" />
    <asp:CheckBox ID="chkIsWizzard" runat="server" Text="Wizard" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="surface" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
    <asp:LinkButton ID="lnkPreview" runat="server" CausesValidation="false" OnClick="lnkPreview_Click">Preview</asp:LinkButton>
    <asp:Panel ID="pnlResultExport" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultExport" runat="server" /></asp:Panel>
    <asp:Label ID="lblExport" runat="server" Text="Export:" /> <asp:LinkButton ID="lnkExportTemplate" runat="server" CausesValidation="false" OnClick="lnkExportTemplate_Click">template</asp:LinkButton>
    <asp:Label ID="lblExportData" runat="server" Text="|" /> <asp:LinkButton ID="lnkExport" runat="server" CausesValidation="false" OnClick="lnkExport_Click">data</asp:LinkButton>
    <asp:Label ID="lblImport" runat="server" Text="Import:" /> <telerik:RadAsyncUpload ID="radDataUpload" runat="server" OnFileUploaded="radDataUpload_FileUploaded" />
    <asp:LinkButton ID="lnkUpload" runat="server" CausesValidation="false" OnClick="lnkUpload_Click">Import</asp:LinkButton>
        <asp:Panel ID="pnlSurfaceFields" runat="server">
            <asp:Button ID="btnNewField" runat="server" Text="New field" CssClass="btn btn-default" CausesValidation="false" OnClick="btnNewField_Click" />
            <asp:Label ID="lblPipe" runat="server" Text="|" />
            <asp:Button ID="btnGrid" runat="server" Text="Grid options" CssClass="btn btn-default" CausesValidation="false" OnClick="btnGrid_Click" />
            <asp:Label ID="lblPipe2" runat="server" Text="|" />
            <asp:Button ID="btnLookCat" runat="server" Text="Picklists" CssClass="btn btn-default" CausesValidation="false" OnClick="btnLookCat_Click" />
            <asp:Label ID="lblFieldsFilter" runat="server" Text="Show" />
            <asp:DropDownList ID="ddTabs" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddTabs_SelectedIndexChanged" />
            <asp:DropDownList ID="ddGroups" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddGroups_SelectedIndexChanged" />
            <table class="table">
                <asp:Repeater ID="rptSurfaceFields" runat="server" OnItemDataBound="rptSurfaceFields_ItemDataBound"><ItemTemplate>
                    <tr><td><%# Eval("surfaceFieldDisplay") %></td><td><%# Eval("surfaceFieldName") %></td><td><asp:Label ID="lblFieldType" runat="server" Text='<%# Eval("surfaceFieldTypeId") %>' /></td>
                        <td><asp:LinkButton ID="lnkEditField" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkEditField_Click">Edit</asp:LinkButton>
                            <asp:LinkButton ID="lnkRemoveField" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkRemoveField_Click">Delete</asp:LinkButton></td></tr>
                </ItemTemplate></asp:Repeater>
            </table>
        </asp:Panel>
        <asp:Panel ID="pnlSurfaceField" runat="server" Visible="false">
            <asp:ValidationSummary ID="ValidationSummary1" runat="server" ValidationGroup="field" />
            <asp:Panel ID="pnlResultSurfaceField" runat="server" Visible="false" CssClass="alert alert-warning"><asp:Label ID="lblResultSurfaceField" runat="server" /></asp:Panel>
            <asp:Label ID="lblDisplay" runat="server" Text="Display" /> <input type="text" id="txtDisplay" runat="server" class="form-control" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtDisplay" ErrorMessage="Enter a display name" ValidationGroup="field" Display="None" />
            <asp:Label ID="lblType" runat="server" Text="Type" /> <asp:DropDownList ID="ddFieldTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddFieldTypes_SelectedIndexChanged" />
            <div id="parentGroup" runat="server"><asp:Label ID="lblParent" runat="server" Text="Tab or group" /> <asp:DropDownList ID="ddParentFields" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddParentFields_SelectedIndexChanged" /></div>
            <asp:Label ID="lblSequence" runat="server" Text="Sequence" /> <asp:DropDownList ID="ddSequence" runat="server" />
            <div id="lookupGroup" runat="server"><asp:Label ID="lblLookupCat" runat="server" Text="Picklist" /> <asp:DropDownList ID="ddLookupCategory" runat="server" />
                <asp:Button ID="btnManagePicklists" runat="server" Text="Manage" CssClass="btn btn-default" CausesValidation="false" OnClick="btnManagePicklists_Click" /></div>
            <div id="moduleLookupGroup" runat="server"><asp:Label ID="lblModuleLookup" runat="server" Text="Lookup object" /> <asp:DropDownList ID="ddModuleLookup" runat="server" /></div>
            <div id="content" runat="server"><asp:Label ID="lblContent" runat="server" Text="Content" /> <asp:DropDownList ID="ddContent" runat="server" /></div>
            <div id="surfaceApp" runat="server"><asp:Label ID="lblSurfaceApp" runat="server" Text="Surface" /> <asp:DropDownList ID="ddSurfaceApps" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSurfaceApps_SelectedIndexChanged" /></div>
            <div id="surfaceAppFields" runat="server"><asp:Label ID="lblSurfaceAppField" runat="server" Text="Field" /> <asp:DropDownList ID="ddSurfaceAppFields" runat="server" /></div>
            <div id="compositeGroup" runat="server"><asp:Label ID="lblComposite" runat="server" Text="Composite page" /> <asp:DropDownList ID="ddComposite" runat="server" /></div>
            <div id="validationGroup" runat="server"><asp:Label ID="lblValidation" runat="server" Text="Validation" /> <asp:CheckBox ID="chkRequired" runat="server" Text="Required" /></div>
            <div id="defaultDateCurrent" runat="server"><asp:Label ID="lblDefaultCurrent" runat="server" Text="Date" /> <asp:CheckBox ID="chkDefaultCurrent" runat="server" Text="Default to today" /></div>
            <div id="isAutoPostback" runat="server"><asp:Label ID="lblIsAutoPostback" runat="server" Text="Post back" /> <asp:CheckBox ID="chkIsAutoPostback" runat="server" Text="On change" /></div>
            <div id="placeholderGroup" runat="server"><asp:Label ID="lblPlaceholder" runat="server" Text="Placeholder" /> <input type="text" id="txtPlaceholder" runat="server" class="form-control" /></div>
            <div id="isControlled" runat="server"><asp:Label ID="lblIsControlled" runat="server" Text="Numbering" /> <asp:CheckBox ID="chkIsControlled" runat="server" Text="Auto number" AutoPostBack="true" OnCheckedChanged="chkIsControlled_CheckedChanged" /></div>
            <div id="controlledValue" runat="server"><asp:Label ID="lblControlledValue" runat="server" Text="Last number" /> <input type="text" id="txtControlledValue" runat="server" class="form-control" /></div>
            <div id="controlText" runat="server"><asp:Label ID="lblControlText" runat="server" Text="Control text" /> <input type="text" id="txtControlText" runat="server" class="form-control" /></div>
            <div id="lengthGroup" runat="server"><asp:Label ID="lblMaxLength" runat="server" Text="Length" /> <input type="text" id="txtLength" runat="server" class="form-control" /></div>
            <asp:Label ID="lblStatus" runat="server" Text="Status" />
            <asp:CheckBox ID="chkActiveField" runat="server" Text="Active" /> <asp:CheckBox ID="chkHiddenField" runat="server" Text="Hidden" />
            <asp:CheckBox ID="chkReadOnlyField" runat="server" Text="Read only" /> <asp:CheckBox ID="chkGridActive" runat="server" Text="In the grid" />
            <asp:CheckBox ID="chkFilter" runat="server" Text="Filter" /> <asp:CheckBox ID="chkUnique" runat="server" Text="Unique" />
            <asp:Button ID="btnSaveSurfaceField" runat="server" Text="Save field" CssClass="btn btn-primary" ValidationGroup="field" OnClick="btnSaveSurfaceField_Click" />
            <asp:Button ID="btnCancelSurfaceField" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancelSurfaceField_Click" />
        </asp:Panel>
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
<%-- each window's own panel (refreshed on every partial postback) sits inside it, so the window stays open; Close posts the page --%>
<div class="modal fade" id="modLoookups" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <uc:surfaceLookups ID="surfaceLookups1" runat="server" />
    <asp:Button ID="btnClosePicklist" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnClosePicklist_Click" />
</div></div></div></div>
<div class="modal fade" id="modLookupCategories" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upLookupCategories" runat="server"><ContentTemplate><uc:surfaceLookupCategories ID="surfaceLookupCategories1" runat="server" /></ContentTemplate></asp:UpdatePanel>
    <asp:Button ID="btnCloseCategory" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCloseCategory_Click" />
</div></div></div></div>
<div class="modal fade" id="modGridOptions" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upGridOptions" runat="server"><ContentTemplate><uc:surfaceGrids ID="surfaceGrids1" runat="server" /></ContentTemplate></asp:UpdatePanel>
    <asp:Button ID="btnCloseGridOptions" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCloseGridOptions_Click" />
    <asp:Button ID="btnClose" runat="server" Text="Done" CssClass="btn btn-default" CausesValidation="false" OnClick="btnClose_Click" />
</div></div></div></div>
