<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Debtors_Procedures" Title="Procedures" %>
<%@ Register Src="~/controls/debtors/procedures.ascx" TagName="procedures" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:procedures ID="procedures1" runat="server" />
</asp:Content>
