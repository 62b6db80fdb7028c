<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "Group b416fa4a": compositeHandler writes ~/controls/composite/Group~b416fa4a.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
