<%@ Control Language="C#" Inherits="controls_module_calendar" %>
<div class="calendar"></div>
