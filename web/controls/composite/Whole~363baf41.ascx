<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "Whole 363baf41": compositeHandler writes ~/controls/composite/Whole~363baf41.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
