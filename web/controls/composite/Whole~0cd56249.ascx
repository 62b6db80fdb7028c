<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "Whole 0cd56249": compositeHandler writes ~/controls/composite/Whole~0cd56249.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
