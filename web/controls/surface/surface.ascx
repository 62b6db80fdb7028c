<%@ Control Language="C#" Inherits="controls_surface_surface" %>
<%@ Register Src="~/controls/admin/notes.ascx" TagName="notes" TagPrefix="uc" %>
<%@ Register Src="~/controls/admin/attachments.ascx" TagName="attachments" TagPrefix="uc" %>
<%@ Register Src="~/controls/module/enquiry.ascx" TagName="enquiry" TagPrefix="uc" %>
<%@ Register Src="~/controls/module/mediswitchMSV.ascx" TagName="mediswitchMSV" TagPrefix="uc" %>
<%-- template of the surface "{surface}": surfaceHandler writes ~/controls/surface/{name}.ascx from it with the surface's fields;
     [[Debtors]] becomes the patient's account (<uc:enquiry ID="enquiryUC" runat="server" />) when the surface has a Debtors field,
     and the marker of MediSwitch the membership check when it has a Mediswitch MSV field --%>
<%-- the surface's result, grid, form and view refresh together, on their own postbacks and the form's buttons; its windows
     refresh inside their bodies, so that an open window stays open --%>
<asp:UpdatePanel ID="upSurfaceApp" runat="server" UpdateMode="Conditional"><ContentTemplate>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlSurfaceGrid" runat="server">
    <asp:Button ID="btnNew" runat="server" Text="New" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNew_Click" />
    [[GridTabs]]
    [[GridRepeaters]]
</asp:Panel>
<asp:UpdatePanel ID="upSurface" runat="server" UpdateMode="Conditional"><ContentTemplate>
<asp:Panel ID="pnlSurfaceForm" runat="server" Visible="false">
    <asp:ValidationSummary ID="valSumSurface" runat="server" CssClass="alert alert-danger" />
    <ul id="fsurfaceTabs" class="nav nav-tabs">[[FormTabs]]</ul>
    <div class="tab-content">[[FormFields]]</div>
    <asp:Panel ID="pnlFormButtons" runat="server">
        <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="SaveWhenValid" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
    </asp:Panel>
    <asp:Panel ID="pnlWizzardButtons" runat="server" Visible="false">
        <asp:Button ID="btnCancelWizzard" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancelWizzard_Click" />
        <asp:Button ID="btnPrevious" runat="server" Text="Previous" CssClass="btn btn-default" CausesValidation="false" OnClick="btnPrevious_Click" />
        <asp:Button ID="btnNext" runat="server" Text="Next" CssClass="btn btn-primary" OnClick="SaveWhenValid" />
        <asp:Button ID="btnFinish" runat="server" Text="Finish" CssClass="btn btn-success" Visible="false" OnClick="SaveWhenValid" />
    </asp:Panel>
</asp:Panel>
</ContentTemplate></asp:UpdatePanel>
<asp:Panel ID="pnlSurfaceView" runat="server" Visible="false">
    [[ViewFields]]
    [[Debtors]]
    <asp:Button ID="btnClose" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnClose_Click" />
</asp:Panel>
</ContentTemplate><Triggers>
    <asp:AsyncPostBackTrigger ControlID="btnSave" /><asp:AsyncPostBackTrigger ControlID="btnCancel" /><asp:AsyncPostBackTrigger ControlID="btnCancelWizzard" />
    <asp:AsyncPostBackTrigger ControlID="btnPrevious" /><asp:AsyncPostBackTrigger ControlID="btnNext" /><asp:AsyncPostBackTrigger ControlID="btnFinish" />
</Triggers></asp:UpdatePanel>
<div class="modal fade" id="modNotes" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upNotesWindow" runat="server"><ContentTemplate><uc:notes ID="notes" runat="server" /></ContentTemplate></asp:UpdatePanel>
</div></div></div></div>
<div class="modal fade" id="modAttachments" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upAttachmentsWindow" runat="server"><ContentTemplate><uc:attachments ID="attachments" runat="server" /></ContentTemplate></asp:UpdatePanel>
</div></div></div></div>
<div class="modal fade" id="modCompleteReg" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content"><div class="modal-body">
    <p>Thank you, your details were saved.</p>
</div></div></div></div>
<div class="modal fade" id="modMediSwitchMSV" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:UpdatePanel ID="upMediSwitchMSV" runat="server"><ContentTemplate>[[MediSwitch]]</ContentTemplate></asp:UpdatePanel>
</div></div></div></div>
