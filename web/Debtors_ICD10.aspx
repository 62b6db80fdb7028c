<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Debtors_ICD10" Title="ICD-10 Codes" %>
<%@ Register Src="~/controls/debtors/icd10.ascx" TagName="icd10" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:icd10 ID="icd1" runat="server" />
</asp:Content>
