<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "Whole 84e7bb76": compositeHandler writes ~/controls/composite/Whole~84e7bb76.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
