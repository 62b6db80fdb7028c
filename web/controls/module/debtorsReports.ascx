<%@ Control Language="C#" Inherits="controls_module_debtorsReports" %>
<%-- the debtors reports: age and assisted reports, listings of the ledger's documents between two dates and the recon by fiscal
     period, on screen or as .xlsx, and the history of the statements made (.xlsx only) --%>
<%-- Excel answers with the .xlsx file itself, so it posts the whole page --%>
<asp:UpdatePanel ID="upReports" runat="server"><ContentTemplate>
<div class="row">
    <div class="col-sm-4"><label>Report</label>
        <asp:DropDownList ID="ddReportType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddReportType_SelectedIndexChanged">
            <asp:ListItem>Debtors Age Report</asp:ListItem>
            <asp:ListItem>Assisted Report</asp:ListItem>
            <asp:ListItem>Invoicing Listings</asp:ListItem>
            <asp:ListItem>Debit Notes Listings</asp:ListItem>
            <asp:ListItem>Credit Notes Listings</asp:ListItem>
            <asp:ListItem>Receipts Listings</asp:ListItem>
            <asp:ListItem>Recon</asp:ListItem>
            <asp:ListItem>Statement History</asp:ListItem>
        </asp:DropDownList></div>
    <div id="divFromDate" runat="server" visible="false" class="col-sm-3"><label>From</label><input type="text" id="txtFromDate" runat="server" class="form-control datepicker" /></div>
    <div id="divToDate" runat="server" visible="false" class="col-sm-3"><label>To</label><input type="text" id="txtToDate" runat="server" class="form-control datepicker" /></div>
    <div class="col-sm-2"><label>&nbsp;</label><br />
        <asp:Button ID="btnGenerate" runat="server" Text="Show" CssClass="btn btn-primary" OnClick="btnGenerate_Click" />
        <asp:LinkButton ID="lnkExportToExcel" runat="server" Visible="false" CssClass="btn btn-default" OnClick="lnkExportToExcel_Click"><span class="glyphicon glyphicon-download-alt"></span> Excel</asp:LinkButton></div>
</div>

<asp:Repeater ID="rptDebtorsAgeReport" runat="server" Visible="false" OnItemDataBound="rptDebtorsAgeReport_ItemDataBound">
    <HeaderTemplate><table class="table table-condensed"><tr><th>Name</th><th>Surname</th><th>Medical aid</th><th>Liable patient</th><th>Liable scheme</th>
        <th>Unallocated</th><th>Invoiced</th><th>Paid</th><th>Due</th><th>Current</th><th>30 days</th><th>60 days</th><th>90 days</th><th>Last invoiced</th><th>Last paid</th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><asp:Label ID="lblPatientName" runat="server" Text='<%# Eval("Name") %>' /></td>
        <td><asp:Label ID="lblPatientSurname" runat="server" Text='<%# Eval("Surname") %>' /></td>
        <td><asp:Label ID="lblMedicalAid" runat="server" Text='<%# Eval("MedicalAid") %>' /></td>
        <td><%# Eval("LiableP", "{0:0.00}") %></td>
        <td><%# Eval("LiableS", "{0:0.00}") %></td>
        <td><%# Eval("Unallocated", "{0:0.00}") %></td>
        <td><asp:Label ID="Invoiced" runat="server" Text='<%# Eval("Invoiced", "{0:0.00}") %>' /></td>
        <td><asp:Label ID="Paid" runat="server" Text='<%# Eval("Paid", "{0:0.00}") %>' /></td>
        <td><asp:Label ID="Due" runat="server" Text='<%# Eval("Due", "{0:0.00}") %>' /></td>
        <td><asp:Label ID="Current" runat="server" Text='<%# Eval("Current", "{0:0.00}") %>' /></td>
        <td><asp:Label ID="d30" runat="server" Text='<%# Eval("d30", "{0:0.00}") %>' /></td>
        <td><asp:Label ID="d60" runat="server" Text='<%# Eval("d60", "{0:0.00}") %>' /></td>
        <td><asp:Label ID="d90" runat="server" Text='<%# Eval("d90", "{0:0.00}") %>' /></td>
        <td><asp:Label ID="lblDateInvoiced" runat="server" Text='<%# Eval("DateInvoiced", "{0:dd/MM/yyyy}") %>' /></td>
        <td><asp:Label ID="lblDatePaid" runat="server" Text='<%# Eval("DatePaid", "{0:dd/MM/yyyy}") %>' /></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>

<asp:Repeater ID="rptDebtorsAssistedReport" runat="server" Visible="false">
    <HeaderTemplate><table class="table table-condensed"><tr><th>Main member</th><th>Due</th><th>Due to assistants</th><th>Paid to assistants</th>
        <th>Due to specialists</th><th>Paid to specialists</th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><%# Server.HtmlEncode(Convert.ToString(Eval("MainMember"))) %></td><td><%# Eval("Due", "{0:0.00}") %></td>
        <td><%# Eval("DueAssistant", "{0:0.00}") %></td><td><%# Eval("PayAssistant", "{0:0.00}") %></td>
        <td><%# Eval("DueSpecialist", "{0:0.00}") %></td><td><%# Eval("PaySpecialist", "{0:0.00}") %></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>

<asp:Repeater ID="rptInvoicingListings" runat="server" Visible="false">
    <HeaderTemplate><table class="table table-condensed"><tr><th>Invoice</th><th>Date</th><th>Patient</th><th>Medical aid</th><th>Member no.</th><th>Doctor</th>
        <th>Lines</th><th>Credited</th><th>Amount</th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><%# Eval("InvoiceNumber") %></td><td><%# Eval("InvoiceDate", "{0:dd/MM/yyyy}") %></td>
        <td><%# Server.HtmlEncode(Eval("PatientName") + " " + Eval("PatientSurname")) %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("MedicalAid"))) %></td>
        <td><%# Server.HtmlEncode(Convert.ToString(Eval("MedicalAidNo"))) %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("Doctor"))) %></td>
        <td><%# Eval("Lines") %></td><td><%# Eval("Credited", "{0:0.00}") %></td><td><%# Eval("Amount", "{0:0.00}") %></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>

<asp:Repeater ID="rptDebitListings" runat="server" Visible="false">
    <HeaderTemplate><table class="table table-condensed"><tr><th>Debit note</th><th>Date</th><th>Patient</th><th>Medical aid</th><th>Description</th><th>Doctor</th><th>Amount</th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><%# Eval("DebitNoteNumber") %></td><td><%# Eval("DebitDate", "{0:dd/MM/yyyy}") %></td>
        <td><%# Server.HtmlEncode(Eval("PatientName") + " " + Eval("PatientSurname")) %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("MedicalAid"))) %></td>
        <td><%# Server.HtmlEncode(Convert.ToString(Eval("Description"))) %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("Doctor"))) %></td>
        <td><%# Eval("Amount", "{0:0.00}") %></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>

<asp:Repeater ID="rptCreditListings" runat="server" Visible="false">
    <HeaderTemplate><table class="table table-condensed"><tr><th>Credit note</th><th>Date</th><th>Type</th><th>Patient</th><th>Medical aid</th><th>Description</th><th>Doctor</th>
        <th>Invoice</th><th>Amount</th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><%# Eval("CreditNoteNumber") %></td><td><%# Eval("CreditDate", "{0:dd/MM/yyyy}") %></td><td><%# Eval("CreditType") %></td>
        <td><%# Server.HtmlEncode(Eval("PatientName") + " " + Eval("PatientSurname")) %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("MedicalAid"))) %></td>
        <td><%# Server.HtmlEncode(Convert.ToString(Eval("Description"))) %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("Doctor"))) %></td>
        <td><%# Eval("InvoiceNumber") %></td><td><%# Eval("Amount", "{0:0.00}") %></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>

<asp:Repeater ID="rptReceiptListings" runat="server" Visible="false">
    <HeaderTemplate><table class="table table-condensed"><tr><th>Receipt</th><th>Date</th><th>Patient</th><th>Medical aid</th><th>Method</th><th>Description</th><th>Doctor</th><th>Amount</th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><%# Eval("ReceiptNumber") %></td><td><%# Eval("ReceiptDate", "{0:dd/MM/yyyy}") %></td>
        <td><%# Server.HtmlEncode(Eval("PatientName") + " " + Eval("PatientSurname")) %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("MedicalAid"))) %></td>
        <td><%# Eval("Method") %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("Description"))) %></td><td><%# Server.HtmlEncode(Convert.ToString(Eval("Doctor"))) %></td>
        <td><%# Eval("Amount", "{0:0.00}") %></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>

<asp:Repeater ID="rptRecon" runat="server" Visible="false">
    <HeaderTemplate><table class="table table-condensed"><tr><th>Period</th><th>Opening</th><th>Invoices</th><th>Debit notes</th><th>Credit notes</th><th>Receipts</th>
        <th>Movement</th><th>Closing</th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><%# Eval("FiscalPeriod") %></td><td><%# Eval("Opening", "{0:0.00}") %></td><td><%# Eval("Invoices", "{0:0.00}") %></td>
        <td><%# Eval("DebitNotes", "{0:0.00}") %></td><td><%# Eval("CreditNotes", "{0:0.00}") %></td><td><%# Eval("Receipts", "{0:0.00}") %></td>
        <td><%# Eval("Movement", "{0:0.00}") %></td><td><%# Eval("Closing", "{0:0.00}") %></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>
</ContentTemplate><Triggers><asp:PostBackTrigger ControlID="lnkExportToExcel" /></Triggers></asp:UpdatePanel>
