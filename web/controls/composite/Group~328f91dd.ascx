<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "Group 328f91dd": compositeHandler writes ~/controls/composite/Group~328f91dd.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
