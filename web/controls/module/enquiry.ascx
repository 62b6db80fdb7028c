<%@ Control Language="C#" Inherits="controls_module_enquiry" %>
<%-- a patient's account: the ledger, bills, payments and journals, assistants' payments, statements and medical-aid claims --%>
<asp:UpdatePanel ID="upAccounts" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
    <asp:HyperLink ID="lnkBack" runat="server" NavigateUrl="javascript:history.back()" Visible="false"><span class="glyphicon glyphicon-arrow-left"></span> Back</asp:HyperLink>
    <div class="row">
        <div class="col-sm-2"><label>Title</label><input type="text" id="txtTitle" runat="server" class="form-control" readonly="readonly" /></div>
        <div class="col-sm-2"><label>Initials</label><input type="text" id="txtInitials" runat="server" class="form-control" readonly="readonly" /></div>
        <div class="col-sm-3"><label>Name</label><input type="text" id="txtName" runat="server" class="form-control" readonly="readonly" /></div>
        <div class="col-sm-3"><label>Surname</label><input type="text" id="txtSurname" runat="server" class="form-control" readonly="readonly" /></div>
        <div class="col-sm-2"><label>Balance</label><input type="text" id="txtAccBalance" runat="server" class="form-control" readonly="readonly" /></div>
    </div>
    <div id="divActions" runat="server">
        <asp:Button ID="btnNewBilling" runat="server" Text="New billing" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewBilling_Click" />
        <asp:LinkButton ID="lnkNewPayment" runat="server" CssClass="btn btn-default" CausesValidation="false" OnClick="lnkNewPayment_Click">New transaction</asp:LinkButton>
        <asp:LinkButton ID="lnkStatement" runat="server" CssClass="btn btn-default" CausesValidation="false" OnClick="lnkStatement_Click">Statement</asp:LinkButton>
        <asp:Button ID="btnNewClaim" runat="server" Text="Claims" CssClass="btn btn-default" Visible="false" CausesValidation="false" OnClick="btnNewClaim_Click" />
    </div>
    <ul class="nav nav-tabs">
        <li><asp:LinkButton ID="lnkAccountHistory" runat="server" CausesValidation="false" OnClick="lnkAccountHistory_Click">Account history</asp:LinkButton></li>
        <li><asp:LinkButton ID="lnkAssistedBillings" runat="server" CausesValidation="false" OnClick="lnkAssistedBillings_Click">Assisted billings</asp:LinkButton></li>
    </ul>
    <asp:Panel ID="pnlAccountHistory" runat="server">
        <table class="table table-condensed">
            <tr><th>Date</th><th>Invoice</th><th>Receipt</th><th>Code</th><th>Description</th><th>Scheme</th><th>Patient</th><th>Allocated</th><th>Amount</th><th>Balance</th><th></th></tr>
            <asp:Repeater ID="rptAccounts" runat="server" OnItemDataBound="rptAccounts_ItemDataBound" OnPreRender="rptAccounts_PreRender"><ItemTemplate>
                <tr><td><asp:HiddenField ID="hfType" runat="server" Value='<%# Eval("procedureType") %>' />
                        <asp:HiddenField ID="hfAllocRef" runat="server" Value='<%# Eval("allocatedReference") %>' />
                        <asp:HiddenField ID="hfClaimSent" runat="server" Value='<%# Eval("claimSent") %>' />
                        <asp:HiddenField ID="hfInvoice" runat="server" Value='<%# Eval("invoiceNo") %>' />
                        <asp:Label ID="lblDateOfService" runat="server" Text='<%# Eval("dateOfService", "{0:dd/MM/yyyy}") %>' /></td>
                    <td><%# Eval("invoiceNo") %></td>
                    <td><%# Eval("receiptNo") %></td>
                    <td><%# Eval("procedureCode") %> <%# Eval("modifier1") %> <%# Eval("modifier4") %></td>
                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("procedureDescription"))) %></td>
                    <td><asp:Label ID="lblLiableScheme" runat="server" Text='<%# Eval("liableMed", "{0:0.00}") %>' /></td>
                    <td><asp:Label ID="lblLiablePatient" runat="server" Text='<%# Eval("liablePat", "{0:0.00}") %>' /></td>
                    <td><asp:Label ID="lblAllocated" runat="server" Text='<%# Eval("allocated", "{0:0.00}") %>' /></td>
                    <td><asp:Label ID="lblAmount" runat="server" Text='<%# Eval("amount", "{0:0.00}") %>' /></td>
                    <td><asp:Label ID="lblRunBal" runat="server" /></td>
                    <td><asp:LinkButton ID="lnkMoveUp" runat="server" CausesValidation="false" ToolTip="Move up" CommandArgument='<%# Eval("recId") + "," + Eval("surfaceItemId") + "," + Eval("dateOfService", "{0:yyyy-MM-dd}") + "," + Eval("sequence") %>' OnClick="lnkMoveUp_Click"><span class="glyphicon glyphicon-arrow-up"></span> Up</asp:LinkButton>
                        <asp:LinkButton ID="lnkMoveDown" runat="server" CausesValidation="false" ToolTip="Move down" CommandArgument='<%# Eval("recId") + "," + Eval("surfaceItemId") + "," + Eval("dateOfService", "{0:yyyy-MM-dd}") + "," + Eval("sequence") %>' OnClick="lnkMoveDown_Click"><span class="glyphicon glyphicon-arrow-down"></span> Down</asp:LinkButton>
                        <asp:LinkButton ID="lnkEditFinal" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEditFinal_Click">Edit</asp:LinkButton>
                        <asp:LinkButton ID="lnkNoEdit" runat="server" Visible="false" Enabled="false" ToolTip="The medical aid has answered the claim">Claimed</asp:LinkButton>
                        <asp:LinkButton ID="lnkCreditNote" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkCreditNote_Click">Credit note</asp:LinkButton>
                        <asp:LinkButton ID="lnkReversal" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkReversal_Click">Reverse</asp:LinkButton>
                        <asp:LinkButton ID="lnkAllocate" runat="server" Visible="false" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkAllocate_Click">Allocate</asp:LinkButton>
                        <asp:LinkButton ID="lnkRemove" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" OnClientClick="return confirm('Remove this line?');">Remove</asp:LinkButton></td></tr>
            </ItemTemplate></asp:Repeater>
        </table>
    </asp:Panel>
    <asp:Panel ID="pnlAssistedBillings" runat="server" Visible="false">
        <table class="table table-condensed">
            <tr><th>Date</th><th>Invoice</th><th>Code</th><th>Assistant</th><th>Description</th><th>Allocated</th><th>Amount</th><th></th></tr>
            <asp:Repeater ID="rptAccountsAssisted" runat="server" OnItemDataBound="rptAccountsAssisted_ItemDataBound"><ItemTemplate>
                <tr><td><asp:HiddenField ID="hfType" runat="server" Value='<%# Eval("procedureType") %>' />
                        <asp:HiddenField ID="hfAllocRef" runat="server" Value='<%# Eval("allocatedAssistReference") %>' />
                        <%# Eval("dateOfService", "{0:dd/MM/yyyy}") %></td>
                    <td><%# Eval("invoiceNo") %></td>
                    <td><%# Eval("procedureCode") %> <%# Eval("modifier1") %></td>
                    <td><%# Eval("modifier3") %> <%# Eval("modifier2") %></td>
                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("procedureDescription"))) %></td>
                    <td><asp:Label ID="lblAllocated" runat="server" Text='<%# Eval("allocatedAssist", "{0:0.00}") %>' /></td>
                    <td><asp:Label ID="lblAmount" runat="server" Text='<%# Eval("amount", "{0:0.00}") %>' /></td>
                    <td><asp:LinkButton ID="lnkPayAssisted" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkPayAssisted_Click">Pay assistant</asp:LinkButton>
                        <asp:LinkButton ID="lnkASTReversal" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkASTReversal_Click">Reverse</asp:LinkButton>
                        <asp:LinkButton ID="lnkASTAllocate" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkASTAllocate_Click">Allocate</asp:LinkButton></td></tr>
            </ItemTemplate></asp:Repeater>
        </table>
    </asp:Panel>
</ContentTemplate></asp:UpdatePanel>

<div class="modal fade" id="modBilling" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content">
<asp:UpdatePanel ID="upBilling" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="modal-header"><h4>New billing</h4></div>
    <div class="modal-body">
        <asp:Panel ID="pnlResultBilling" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultBilling" runat="server" /></asp:Panel>
        <asp:ValidationSummary ID="valBilling" runat="server" ValidationGroup="billing" CssClass="alert alert-danger" />
        <div class="row">
            <div class="col-sm-3"><label>Date of service</label><input type="text" id="txtBillingDate" runat="server" class="form-control palette-datepicker" /></div>
            <div class="col-sm-3"><label>Code</label><asp:TextBox ID="txtBillingCode" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtBillingCode_TextChanged" /></div>
            <div class="col-sm-6"><label>Procedure</label><asp:DropDownList ID="ddBillingDescription" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddDescription_SelectedIndexChanged" /></div>
        </div>
        <div class="row">
            <div class="col-sm-4"><label>Tariff</label><asp:DropDownList ID="ddBillingTariff" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddBillingTariff_SelectedIndexChanged" /></div>
            <div class="col-sm-4"><label>Place of service</label><asp:DropDownList ID="ddPlaceOfservice" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddPlaceOfservice_SelectedIndexChanged" /></div>
            <div class="col-sm-4"><label>Doctor</label><asp:DropDownList ID="ddBillingDoctor" runat="server" CssClass="form-control" /></div>
        </div>
        <div class="row">
            <div class="col-sm-6"><label>ICD-10</label><asp:DropDownList ID="ddBillingICD10" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddBillingICD10_SelectedIndexChanged" /></div>
            <div class="col-sm-6"><label>Further ICD-10 codes</label><asp:ListBox ID="lstBillingICd10" runat="server" CssClass="form-control" SelectionMode="Multiple" Rows="3" OnSelectedIndexChanged="lstBillingICd10_SelectedIndexChanged" /></div>
        </div>
        <div id="divExternalCause" runat="server" visible="false"><label>External cause</label><asp:TextBox ID="txtExternalCause" runat="server" CssClass="form-control" />
            <asp:RequiredFieldValidator ID="reqtxtExternalCause" runat="server" ControlToValidate="txtExternalCause" Enabled="false" ValidationGroup="billing" Display="None" ErrorMessage="An external cause is required for this ICD-10 code" /></div>
        <div class="row">
            <div class="col-sm-4"><label>Authorisation no.</label><asp:TextBox ID="txtAuthNo" runat="server" CssClass="form-control" /></div>
            <div class="col-sm-4"><label>Referring doctor no.</label><asp:TextBox ID="txtRefDocNo" runat="server" CssClass="form-control" /></div>
            <div class="col-sm-4"><label>Referring doctor</label><asp:TextBox ID="txtRefDocName" runat="server" CssClass="form-control" /></div>
        </div>
        <div class="row">
            <div class="col-sm-2"><label>Qty</label><asp:TextBox ID="txtBillingQty" runat="server" CssClass="form-control" Text="1" AutoPostBack="true" OnTextChanged="txtBillingQty_TextChanged" /></div>
            <div class="col-sm-2"><label>Unit price</label><asp:TextBox ID="txtBillingUnitPrice" runat="server" CssClass="form-control" Text="0.00" AutoPostBack="true" OnTextChanged="txtBillingUnitPrice_TextChanged" /></div>
            <div class="col-sm-2"><label>Total</label><input type="text" id="txtBillingTotal" runat="server" class="form-control" value="0.00" readonly="readonly" /></div>
            <div class="col-sm-3"><label>Patient liable</label><asp:TextBox ID="txtBillingLiablePat" runat="server" CssClass="form-control" Text="0.00" AutoPostBack="true" OnTextChanged="txtBillingLiablePat_TextChanged" /></div>
            <div class="col-sm-3"><label>Scheme liable</label><asp:TextBox ID="txtBillingLiableScheme" runat="server" CssClass="form-control" Text="0.00" AutoPostBack="true" OnTextChanged="txtBillingLiableScheme_TextChanged" /></div>
        </div>
        <p>
            <asp:Button ID="btnMods" runat="server" Text="Modifiers" CssClass="btn btn-default" Enabled="false" CausesValidation="false" OnClick="btnMods_Click" />
            <asp:Button ID="btnPost" runat="server" Text="Post line" CssClass="btn btn-primary" ValidationGroup="billing" OnClick="btnPost_Click" />
            <asp:Button ID="btnFinaliseBill" runat="server" Text="Finalise bill" CssClass="btn btn-success" CausesValidation="false" OnClick="btnFinaliseBill_Click" />
        </p>
        <table class="table table-condensed">
            <tr><th>Date</th><th>Invoice</th><th>Code</th><th>Modifier</th><th>ICD-10</th><th>Qty</th><th>Unit</th><th>Amount</th><th></th></tr>
            <asp:Repeater ID="rptBillingAccounts" runat="server"><ItemTemplate>
                <tr><td><asp:Label ID="lblDateOfService" runat="server" Text='<%# Eval("dateOfService", "{0:dd/MM/yyyy}") %>' /></td>
                    <td><asp:Label ID="lblInvoiceNo" runat="server" Text='<%# Eval("invoiceNo") %>' /></td>
                    <td><asp:Label ID="lblProcedureCode" runat="server" Text='<%# Eval("procedureCode") %>' /></td>
                    <td><%# Eval("modifier1") %> <%# Eval("modifier4") %></td>
                    <td><asp:Label ID="lblICD10" runat="server" Text='<%# Eval("icd1") %>' /></td>
                    <td><asp:Label ID="lblQty" runat="server" Text='<%# Eval("qty", "{0:0.00}") %>' /></td>
                    <td><asp:Label ID="lblUnitFee" runat="server" Text='<%# Eval("unitFee", "{0:0.00}") %>' /></td>
                    <td><%# Eval("amount", "{0:0.00}") %></td>
                    <td><asp:LinkButton ID="lnkEdit" runat="server" CausesValidation="false" OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                        <asp:LinkButton ID="lnkRemoveBilling" runat="server" CausesValidation="false" CommandArgument='<%# Eval("procedureCode") %>' OnClick="lnkRemoveBilling_Click">Remove</asp:LinkButton></td></tr>
            </ItemTemplate></asp:Repeater>
        </table>
    </div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>

<div class="modal fade" id="modModifiers" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upModifiers" runat="server"><ContentTemplate>
    <div class="modal-header"><h4>Modifiers for <asp:Label ID="lblModProcedure" runat="server" /></h4></div>
    <div class="modal-body">
        <label>Modifier</label><asp:DropDownList ID="ddBillingModifier" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddBillingModifier_SelectedIndexChanged" />
        <div id="divModMinutes" runat="server" visible="false"><label>Minutes</label><input type="text" id="txtModMinutes" runat="server" class="form-control" /></div>
        <div id="divModBMI" runat="server" visible="false">
            <label>Height (cm)</label><asp:TextBox ID="txtModHeight" runat="server" CssClass="form-control" />
            <label>Weight (kg)</label><asp:TextBox ID="txtModWeight" runat="server" CssClass="form-control" />
        </div>
        <div id="divModAssistant" runat="server" visible="false">
            <label>Assistant</label><asp:DropDownList ID="ddModAssistant" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddModAssistant_SelectedIndexChanged" />
            <label>Registration no.</label><asp:TextBox ID="txtModAssistantRegistration" runat="server" CssClass="form-control" />
            <label>Surname</label><asp:TextBox ID="txtModAssistantSurname" runat="server" CssClass="form-control" />
        </div>
        <p><asp:Button ID="btnAddModifier" runat="server" Text="Add modifier" CssClass="btn btn-default" CausesValidation="false" OnClick="btnAddModifier_Click" /></p>
        <ul class="list-unstyled">
            <asp:Repeater ID="rptModifier" runat="server"><ItemTemplate>
                <li><%# Container.DataItem %> <asp:LinkButton ID="lnkModRemove" runat="server" CausesValidation="false" CommandArgument='<%# Container.DataItem %>' OnClick="lnkModRemove_Click">Remove</asp:LinkButton></li>
            </ItemTemplate></asp:Repeater>
        </ul>
        <asp:Button ID="btnPostModifier" runat="server" Text="Post with modifiers" CssClass="btn btn-primary" ValidationGroup="billing" OnClick="btnPostModifier_Click" />
    </div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>

<div class="modal fade" id="modEdit" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content">
<asp:UpdatePanel ID="upEdit" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="modal-header"><h4>Edit line</h4></div>
    <div class="modal-body">
        <asp:Panel ID="pnlResultEditLine" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultEditLine" runat="server" /></asp:Panel>
        <asp:ValidationSummary ID="valEdit" runat="server" ValidationGroup="editLine" CssClass="alert alert-danger" />
        <div class="row">
            <div class="col-sm-3"><label>Date of service</label><input type="text" id="txtEditLineDate" runat="server" class="form-control palette-datepicker" /></div>
            <div class="col-sm-3"><label>Code</label><asp:TextBox ID="txtEditLineCode" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtBillingCode_TextChanged" /></div>
            <div class="col-sm-6"><label>Procedure</label><asp:DropDownList ID="ddEditLineDescription" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddDescription_SelectedIndexChanged" /></div>
        </div>
        <div class="row">
            <div class="col-sm-4"><label>Tariff</label><asp:DropDownList ID="ddEditLineTariff" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddBillingTariff_SelectedIndexChanged" /></div>
            <div class="col-sm-4"><label>Place of service</label><asp:DropDownList ID="ddEditLineServiceSite" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEditLineServiceSite_SelectedIndexChanged" /></div>
            <div class="col-sm-4"><label>Doctor</label><asp:DropDownList ID="ddEditLineDoctor" runat="server" CssClass="form-control" /></div>
        </div>
        <div class="row">
            <div class="col-sm-6"><label>ICD-10</label><asp:DropDownList ID="ddEditLineICD10" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEditLineICD10_SelectedIndexChanged" /></div>
            <div class="col-sm-6"><label>Further ICD-10 codes</label><asp:ListBox ID="lstEditLineICD10" runat="server" CssClass="form-control" SelectionMode="Multiple" Rows="3" OnSelectedIndexChanged="lstEditLineICD10_SelectedIndexChanged" /></div>
        </div>
        <div id="divEditLineExternalCause" runat="server" visible="false"><label>External cause</label><asp:TextBox ID="txtEditLineExternalCause" runat="server" CssClass="form-control" />
            <asp:RequiredFieldValidator ID="reqtxtEditLineExternalCause" runat="server" ControlToValidate="txtEditLineExternalCause" Enabled="false" ValidationGroup="editLine" Display="None" ErrorMessage="An external cause is required for this ICD-10 code" /></div>
        <div class="row">
            <div class="col-sm-4"><label>Authorisation no.</label><asp:TextBox ID="txtEditLineAuthNo" runat="server" CssClass="form-control" /></div>
            <div class="col-sm-4"><label>Referring doctor no.</label><asp:TextBox ID="txtEditLineRefDocNo" runat="server" CssClass="form-control" /></div>
            <div class="col-sm-4"><label>Referring doctor</label><asp:TextBox ID="txtEditLineRefDocName" runat="server" CssClass="form-control" /></div>
        </div>
        <div class="row">
            <div class="col-sm-2"><label>Qty</label><asp:TextBox ID="txtEditLineQty" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtBillingQty_TextChanged" /></div>
            <div class="col-sm-2"><label>Unit price</label><asp:TextBox ID="txtEditLineUnitPrice" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtBillingUnitPrice_TextChanged" /></div>
            <div class="col-sm-2"><label>Total</label><input type="text" id="txtEditLineTotal" runat="server" class="form-control" value="0.00" readonly="readonly" /></div>
            <div class="col-sm-3"><label>Patient liable</label><asp:TextBox ID="txtEditLineLiablePat" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtEditLineLiablePat_TextChanged" /></div>
            <div class="col-sm-3"><label>Scheme liable</label><asp:TextBox ID="txtEditLineLiableScheme" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtEditLineLiableScheme_TextChanged" /></div>
        </div>
        <label>Modifier</label><asp:DropDownList ID="ddEditLineModifier" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddBillingModifier_SelectedIndexChanged" />
        <div id="divEditModMinutes" runat="server" visible="false"><label>Minutes</label><asp:TextBox ID="txtEditLineModMinutes" runat="server" CssClass="form-control" AutoPostBack="true" OnTextChanged="txtEditLineModMinutes_TextChanged" /></div>
        <div id="divEditModBMI" runat="server" visible="false">
            <label>Height (cm)</label><asp:TextBox ID="txtEditModHeight" runat="server" CssClass="form-control" />
            <label>Weight (kg)</label><asp:TextBox ID="txtEditModWeight" runat="server" CssClass="form-control" />
        </div>
        <div id="divEditModAssistant" runat="server" visible="false">
            <label>Assistant</label><asp:DropDownList ID="ddEditModAssistant" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEditModAssistant_SelectedIndexChanged" />
            <label>Registration no.</label><asp:TextBox ID="txtEditModRegistration" runat="server" CssClass="form-control" />
            <label>Surname</label><asp:TextBox ID="txtEditModSurname" runat="server" CssClass="form-control" />
        </div>
        <p><asp:Button ID="btnSaveEdit" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="editLine" OnClick="btnSaveEdit_Click" /></p>
    </div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>

<div class="modal fade" id="modPayment" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upPayment" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="modal-header"><h4><asp:Label ID="lblPaymentHeading" runat="server" Text="New Transaction" /></h4></div>
    <div class="modal-body">
        <asp:Panel ID="pnlResultPayment" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultPayment" runat="server" /></asp:Panel>
        <label>Transaction type</label><asp:DropDownList ID="ddTransactionType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddTransactionType_SelectedIndexChanged" />
        <label>Method</label><asp:DropDownList ID="ddPaymentMethod" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddPaymentMethod_SelectedIndexChanged" />
        <label>Doctor</label><asp:DropDownList ID="ddPaymentDoctor" runat="server" CssClass="form-control" />
        <label>Date</label><input type="text" id="txtPaymentDate" runat="server" class="form-control palette-datepicker" />
        <label>Amount</label><input type="text" id="txtPaymentAmount" runat="server" class="form-control" value="0.00" />
        <div id="divAllocateTo" runat="server"><label>Allocate to</label><asp:ListBox ID="lstBillings" runat="server" CssClass="form-control" SelectionMode="Multiple" Rows="5" /></div>
        <p><asp:Button ID="btnTakePayment" runat="server" Text="Process Transaction" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnTakePayment_Click" /></p>
    </div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>

<div class="modal fade" id="modPaymentAssist" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upPaymentAssist" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="modal-header"><h4><asp:Label ID="lblPaymentAssistedHeading" runat="server" Text="New Assistant Payment" /></h4></div>
    <div class="modal-body">
        <asp:Panel ID="pnlResultPaymentAssist" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResultPaymentAssist" runat="server" /></asp:Panel>
        <label>Method</label><asp:DropDownList ID="ddPaymentAssistMethod" runat="server" CssClass="form-control">
            <asp:ListItem Value="CASH">Cash</asp:ListItem>
            <asp:ListItem Value="EFT">EFT</asp:ListItem>
            <asp:ListItem Value="CHQ">Cheque</asp:ListItem>
            <asp:ListItem Value="CRED">Credit</asp:ListItem>
        </asp:DropDownList>
        <label>Doctor</label><asp:DropDownList ID="ddPaymentAssistDoctor" runat="server" CssClass="form-control" />
        <label>Date</label><input type="text" id="txtPaymentAssistDate" runat="server" class="form-control palette-datepicker" />
        <label>Amount</label><input type="text" id="txtPaymentAssistAmount" runat="server" class="form-control" value="0.00" />
        <label>Allocate to</label><asp:ListBox ID="lstBillingsAssist" runat="server" CssClass="form-control" SelectionMode="Multiple" Rows="5" />
        <p><asp:Button ID="btnTakePaymentAssist" runat="server" Text="Take Payment" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnTakePaymentAssist_Click" /></p>
    </div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>

<div class="modal fade" id="modStatement" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upStatement" runat="server"><Triggers><asp:PostBackTrigger ControlID="btnCreateStatement" /></Triggers><ContentTemplate>
    <div class="modal-header"><h4>Statement</h4></div>
    <div class="modal-body">
        <asp:Panel ID="pnlResultStatement" runat="server" Visible="false" CssClass="alert alert-info">The statement could not be made.</asp:Panel>
        <label>Statement date</label><input type="text" id="txtStatementDate" runat="server" class="form-control palette-datepicker" />
        <label>Balance brought forward after (days, 0 for all lines)</label><input type="text" id="txtBBF" runat="server" class="form-control" value="0" />
        <label>Lines a page</label><input type="text" id="txtLineCount" runat="server" class="form-control" value="25" />
        <asp:CheckBox ID="chkShowHidden" runat="server" Text="Show credited and reversed lines" />
        <asp:CheckBox ID="chkLatZero" runat="server" Text="From the last zero balance" />
        <p><asp:Button ID="btnCreateStatement" runat="server" Text="Download PDF" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnCreateStatement_Click" /></p>
        <label>Message</label><textarea id="txtEmailBodyMessage" runat="server" class="form-control" rows="3"></textarea>
        <asp:CheckBox ID="chkEmailMedicalAid" runat="server" Text="To the medical aid" />
        <asp:CheckBox ID="chkEmailPatient" runat="server" Text="To the account holder" />
        <asp:CheckBox ID="chkEmailPractice" runat="server" Text="To the practice" />
        <p><asp:Button ID="btnEmailStatement" runat="server" Text="E-mail statement" CssClass="btn btn-default" CausesValidation="false" OnClick="btnEmailStatement_Click" /></p>
        <div id="emailResults" runat="server">
            <asp:Label ID="lblEmailResultMedical" runat="server" /><br />
            <asp:Label ID="lblEmailResultPatient" runat="server" /><br />
            <asp:Label ID="lblEmailResultPractice" runat="server" />
        </div>
    </div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>

<div class="modal fade" id="modClaim" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content">
<asp:UpdatePanel ID="upClaim" runat="server"><ContentTemplate>
    <div class="modal-header"><h4>Claims <asp:Label ID="lblClaimHeading" runat="server" /> <asp:Label ID="globe" runat="server" CssClass="glyphicon glyphicon-globe" /></h4></div>
    <div class="modal-body">
        <asp:Label ID="lblMSVVerified" runat="server" Visible="false" CssClass="text-warning" Text="The membership of this patient has not been verified." />
        <table class="table table-condensed">
            <tr><th></th><th>Invoice</th><th>Date</th><th>ICD-10</th><th>Amount</th><th></th></tr>
            <asp:Repeater ID="rptClaimable" runat="server" OnItemDataBound="rptClaimable_ItemDataBound" OnPreRender="rptClaimable_PreRender"><ItemTemplate>
                <tr><td><asp:CheckBox ID="chkId" runat="server" /></td>
                    <td><asp:Label ID="lblInvoiceNo" runat="server" Text='<%# Eval("invoiceNo") %>' /></td>
                    <td><%# Eval("dateOfService", "{0:dd/MM/yyyy}") %></td>
                    <td><%# Eval("icd1") %></td>
                    <td><%# Eval("amount", "{0:0.00}") %></td>
                    <td><asp:Label ID="lblError" runat="server" CssClass="text-danger" /></td></tr>
            </ItemTemplate></asp:Repeater>
        </table>
        <asp:Button ID="btnSubmitClaims" runat="server" Text="Submit claims" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSubmitClaims_Click" />
        <h4>History</h4>
        <table class="table table-condensed">
            <asp:Repeater ID="rptClaimHistoryMain" runat="server" OnPreRender="rptClaimHistory_PreRender"><ItemTemplate>
                <tr><td><asp:Label ID="lblInvoiceNo" runat="server" Text='<%# Eval("invoiceNo") %>' /></td>
                    <td><asp:Label ID="lblDateOfService" runat="server" Text='<%# Eval("dateOfService", "{0:dd/MM/yyyy}") %>' /></td>
                    <td><asp:Label ID="lblICD" runat="server" Text='<%# Eval("icd1") %>' /></td>
                    <td><asp:Label ID="lblClaimResponse" runat="server" Text='<%# Eval("claimResponse") %>' />
                        <asp:HiddenField ID="hfClaimResultCode" runat="server" Value='<%# Eval("responseResultCode") %>' />
                        <asp:HiddenField ID="hfClaimResponseParty" runat="server" Value='<%# Eval("respondingParty") %>' />
                        <asp:HiddenField ID="hfReversalAllowed" runat="server" Value='<%# Eval("reversalAllowed") %>' />
                        <asp:Repeater ID="rptClaimHistoryDetails" runat="server" OnDataBinding="rptClaimHistoryDetails_DataBinding" OnPreRender="rptClaimHistoryDetails_PreRender"><ItemTemplate>
                            <asp:Label ID="lblClaimResponse" runat="server" Text='<%# Eval("claimResponse") %>' />
                        </ItemTemplate></asp:Repeater>
                        <asp:Repeater ID="rptClaimResponseHeader" runat="server" OnDataBinding="rptClaimResponseHeader_DataBinding"><ItemTemplate>
                            <table class="table table-condensed">
                                <asp:Repeater ID="rptClaimResponseDetail" runat="server" OnDataBinding="rptClaimResponseDetail_DataBinding" OnItemDataBound="rptClaimResponseDetail_ItemDataBound">
                                    <HeaderTemplate><tr><th>Claimed</th><th>To provider</th><th>Patient liable</th><th></th></tr></HeaderTemplate>
                                    <ItemTemplate><tr><td><asp:Label ID="lblTreatmentClaimedAmount" runat="server" Text='<%# Eval("treatmentClaimedAmount", "{0:0.00}") %>' /></td>
                                        <td><asp:Label ID="lblAuthAmountToProvider" runat="server" Text='<%# Eval("authAmountToProvider", "{0:0.00}") %>' /></td>
                                        <td><asp:Label ID="lblPatientLiableAmount" runat="server" Text='<%# Eval("patientLiableAmount", "{0:0.00}") %>' /></td>
                                        <td><asp:Repeater ID="rptCLaimResponseErrors" runat="server" OnDataBinding="rptCLaimResponseErrors_DataBinding"><ItemTemplate><%# Eval("errorDescription") %><br /></ItemTemplate></asp:Repeater></td></tr></ItemTemplate>
                                    <FooterTemplate><tr><td><asp:Label ID="lblTotalAmount" runat="server" /></td><td><asp:Label ID="lblTotalMedicalLiable" runat="server" /></td><td><asp:Label ID="lblTotalPatientLiable" runat="server" /></td><td></td></tr></FooterTemplate>
                                </asp:Repeater>
                            </table>
                        </ItemTemplate></asp:Repeater>
                        <asp:Repeater ID="rptClaimHistoryLog" runat="server" OnDataBinding="rptClaimHistoryLog_DataBinding"><ItemTemplate><%# Eval("claimResponse") %><br /></ItemTemplate></asp:Repeater></td>
                    <td><asp:LinkButton ID="btnClaimReverse" runat="server" CausesValidation="false" CommandArgument='<%# Eval("claimLogId") %>' OnClick="btnClaimReverse_Click">Reverse</asp:LinkButton>
                        <asp:LinkButton ID="btnClaimForceResponse" runat="server" CausesValidation="false" OnClick="btnClaimForceResponse_Click">Fetch response</asp:LinkButton>
                        <asp:LinkButton ID="btnClaimResubmit" runat="server" CausesValidation="false" CommandArgument='<%# Eval("invoiceNo") %>' OnClick="btnClaimResubmit_Click">Resubmit</asp:LinkButton>
                        <asp:Label ID="lblClaimHistoryError" runat="server" CssClass="text-danger" /></td></tr>
            </ItemTemplate></asp:Repeater>
        </table>
        <asp:Button ID="btnCloseClaims" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" data-dismiss="modal" OnClick="btnCloseClaims_Click" />
    </div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>
