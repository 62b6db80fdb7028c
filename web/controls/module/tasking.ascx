<%@ Control Language="C#" Inherits="controls_module_tasking" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<!-- #include file="taskPanels.inc" -->
