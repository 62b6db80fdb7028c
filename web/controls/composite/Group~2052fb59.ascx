<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "Group 2052fb59": compositeHandler writes ~/controls/composite/Group~2052fb59.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
