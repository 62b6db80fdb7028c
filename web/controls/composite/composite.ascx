<%@ Control Language="C#" Inherits="controls_composite_composite" %>
<%-- template of the composite canvas "{composite}": compositeHandler writes ~/controls/composite/{name}.ascx from it --%>
<asp:PlaceHolder ID="plcCompositeCanvases" runat="server" />
