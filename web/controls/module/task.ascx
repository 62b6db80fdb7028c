<%@ Control Language="C#" Inherits="controls_module_task" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<!-- #include file="taskPanels.inc" -->
