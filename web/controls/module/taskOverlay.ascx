<%@ Control Language="C#" Inherits="controls_module_taskOverlay" %>
<%@ Register Src="~/controls/module/task.ascx" TagName="task" TagPrefix="uc" %>
<div class="form-inline">
    Customer <asp:DropDownList ID="ddCustomerCode" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddCustomerCode_SelectedIndexChanged" />
    Version <asp:DropDownList ID="ddSnapshotVersions" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddSnapshotVersions_SelectedIndexChanged" />
    <asp:Button ID="btnNewSnapshot" runat="server" Text="New snapshot" CssClass="btn btn-default" OnClick="btnNewSnapshot_Click" />
    <asp:Button ID="btnClose" runat="server" Text="Close" CssClass="btn btn-default" OnClick="btnClose_Click" />
</div>
<p>Click the picture where the task belongs.</p>
<div id="divOverlayWrapper1" runat="server" style="position: relative;"><div id="divOverlayColour" runat="server"><div id="divOverlayImg" runat="server"><asp:ImageButton ID="imgOverlay" runat="server" OnClick="imgOverlay_Click" /></div></div></div>
<div class="modal fade" id="modTask" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <uc:task ID="ucTask" runat="server" />
</div></div></div></div>
<script>function ResetTaskModalScrollPosition() { $('#modTask').scrollTop(0); }</script>
