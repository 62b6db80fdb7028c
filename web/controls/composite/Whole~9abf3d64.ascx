<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "Whole 9abf3d64": compositeHandler writes ~/controls/composite/Whole~9abf3d64.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
