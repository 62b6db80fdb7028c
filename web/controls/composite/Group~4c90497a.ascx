<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "Group 4c90497a": compositeHandler writes ~/controls/composite/Group~4c90497a.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
