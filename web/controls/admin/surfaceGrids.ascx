<%@ Control Language="C#" Inherits="controls_admin_surfaceGrids" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:CheckBox ID="chkAllowAdd" runat="server" Text="Add" AutoPostBack="true" OnCheckedChanged="chkAllowAdd_CheckedChanged" />
<asp:CheckBox ID="chkAllowEdit" runat="server" Text="Edit" AutoPostBack="true" OnCheckedChanged="chkAllowEdit_CheckedChanged" />
<asp:CheckBox ID="chkAllowRemove" runat="server" Text="Delete" AutoPostBack="true" OnCheckedChanged="chkAllowRemove_CheckedChanged" />
<asp:CheckBox ID="chkAllowView" runat="server" Text="View" AutoPostBack="true" OnCheckedChanged="chkAllowView_CheckedChanged" />
<asp:CheckBox ID="chkAllowSort" runat="server" Text="Sort" AutoPostBack="true" OnCheckedChanged="chkAllowSort_CheckedChanged" />
<asp:CheckBox ID="chkAllowFilter" runat="server" Text="Filter" AutoPostBack="true" OnCheckedChanged="chkAllowFilter_CheckedChanged" />
<asp:CheckBox ID="chkIsTabbed" runat="server" Text="Tabbed" AutoPostBack="true" OnCheckedChanged="chkIsTabbed_CheckedChanged" />
Rows <asp:DropDownList ID="ddlPaging" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlPaging_SelectedIndexChanged">
    <asp:ListItem Value="10">10</asp:ListItem><asp:ListItem Value="25">25</asp:ListItem><asp:ListItem Value="50">50</asp:ListItem><asp:ListItem Value="100">100</asp:ListItem>
</asp:DropDownList>
<asp:Label ID="lblddlEditTypes" runat="server" Text="Edit in" /> <asp:DropDownList ID="ddlEditTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlEditTypes_SelectedIndexChanged" />
View icon <asp:DropDownList ID="ddlViewIcon" runat="server">
    <asp:ListItem Value="glyphicon-eye-open">eye</asp:ListItem><asp:ListItem Value="glyphicon-search">search</asp:ListItem>
</asp:DropDownList>
<asp:Button ID="btnSave" runat="server" Text="Save grid options" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSave_Click" />
<table class="table">
    <tr><asp:Repeater ID="rptSurfaceFieldsHeaders" runat="server"><ItemTemplate><th><%# Eval("surfaceFieldDisplay") %></th></ItemTemplate></asp:Repeater>
        <th id="thEdit" runat="server">Edit</th><th id="thRemove" runat="server">Delete</th><th id="thView" runat="server">View</th></tr>
    <tr><asp:Repeater ID="rptSurfaceFields" runat="server"><ItemTemplate><td>...</td></ItemTemplate></asp:Repeater>
        <td id="tdEdit" runat="server"><span class="glyphicon glyphicon-pencil"></span></td><td id="tdRemove" runat="server"><span class="glyphicon glyphicon-trash"></span></td><td id="tdView" runat="server"><span class="glyphicon glyphicon-eye-open"></span></td></tr>
</table>
<asp:Button ID="btnNewField" runat="server" Text="New" CssClass="btn btn-default" Enabled="false" />
