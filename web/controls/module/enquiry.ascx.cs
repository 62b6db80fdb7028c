/*
 * Runs an account enquiry control. On first load it copies the patient profile onto stored billing
 * lines and binds the page. Its click handlers open the billing, payment and statement dialogs by
 * registering client scripts. A statement is built by loading every line for the account, merging
 * practice and account fields into the header and body templates, and rendering the line table
 * with BuildAccountLines. The balance goes into the body, split into VAT parts when the template
 * asks for them, and the result is written as a PDF under upload/documents. State passes between
 * requests in Session["account"] and Session["modList"], and errors go to
 * exception.HandleException.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using System.Xml.XPath;
using System.Xml.Xsl;

using Telerik;

using framework_library;
using framework_business;

using System.IO;

public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    /// <summary>
    /// Renders the statement's account lines as HTML table markup and returns it as a string.
    /// Running balances are worked out first, then the list is optionally trimmed back to the last
    /// zero balance, and then one row is written per shown line. Payment-assist and claim-assist
    /// lines (procedureType "PA" and "CA") are never printed, but their amounts still count in the
    /// running balance. balforward is a number of days before statementDate, and lineCount is the
    /// number of rows per printed page.
    /// </summary>
    private String BuildAccountLines(ArrayList accountList, Int32 balforward, DateTime statementDate, Boolean includeHidden, Int32 lineCount, Boolean fromZero)
    {
        StringBuilder sbLines = new StringBuilder();
        // Whether the current line is shown. It is reset to true for each line and cleared by the
        // date, visibility and brought-forward checks.
        Boolean sl = true;
        // Patient and medical-aid liability totals. They add up every non-PA/CA line, including
        // lines that are hidden or suppressed from display.
        Decimal patTot = 0;
        Decimal medTot = 0;
        // Holds the running balance of the last line folded into the brought-forward amount. That
        // value is printed as the "Balance brought forward" row.
        Decimal runBal = 0;
        Int32 bbfAmt = 0;
        // Cut-off date for the brought-forward balance. It is only computed while no line has been
        // shown yet.
        DateTime bbfDate = DateTime.MinValue;
        Boolean bbfFlg = false;
        // actCnt counts the non-PA/CA lines examined so far, and actLine counts the lines actually
        // printed. Page breaks are keyed on actLine.
        Int32 actCnt = 0;
        Int32 actLine = 0;
        Int32 lineCheck = 0;
        String patNam = String.Empty;

        try
        {
            // A zero or negative value switches the brought-forward behaviour off completely.
            if (balforward > 0)
            {
                bbfFlg = true;
                bbfAmt = balforward;
            }

            // Running balances are computed over the whole list in its given order, PA/CA lines
            // included, before any filtering. Each line's printed Balance is therefore the
            // cumulative total up to that line.
            Decimal balToDate = 0;
            foreach (oAccount act in accountList)
            {
                balToDate += act.amount;
                act.runningBal = balToDate;
            }

            // Walks the lines from newest to oldest and keeps only those after the most recent
            // point where the balance had dropped to zero or below. Example: amounts 100, -100,
            // 50, 30 give balances 100, 0, 50, 80. Reversed, the lines at 80 and 50 are kept, and
            // the line at 0 (amount -100) stops the walk, so only the 50 and 30 lines remain. Note
            // that Reverse works in place on the list that was passed in.
            if (fromZero)
            {
                // Becomes true once a positive balance has been seen, or once the first
                // zero-or-below line has been taken. After that, the next zero-or-below line with
                // a non-zero amount ends the walk.
                Boolean setZero = false;

                ArrayList actListNew = new ArrayList();
                accountList.Reverse();
                foreach (oAccount acc in accountList) if (acc.procedureType != "PA" && acc.procedureType != "CA")
                        {
                            Boolean showAct = true;
                            
                            // Decimal.Round without a digit count rounds to a whole number, so a
                            // balance of 0.40 does not count as positive here.
                            if (Decimal.Round(acc.runningBal) > 0)
                                setZero = true;
                            // A hidden line can still set setZero through its balance, but it is
                            // not added to the trimmed list.
                            if (!includeHidden)
                                if (!acc.isVisible)
                                    showAct = false;
                            if (showAct)
                            {
                                // Lines with a zero amount never stop the walk, even when their
                                // balance is zero.
                                if (Decimal.Round(acc.runningBal, 2) <= 0
                                    && Decimal.Round(acc.amount, 2) != 0)
                                {
                                    if (setZero)
                                    {
                                        break;
                                    }
                                    else
                                        setZero = true;
                                }
                                actListNew.Add(acc);

                            }

                        }
                // Reversing again restores oldest-first order, which the brought-forward and
                // running-balance display depend on.
                actListNew.Reverse();
                accountList = actListNew;
            }

            // The header row has twelve columns. The brought-forward and total rows below are laid
            // out against these same columns.
            sbLines.AppendLine("<table cellpadding='1' cellspacing='0' border='1' style='width:100%; border: 1px solid #000000;'>");
            //Headers
            sbLines.AppendLine("<tr style='background-color: #F0F0F0;'>");
            sbLines.AppendLine("<td style='width:6%;'><b>Date</b></td>");
            sbLines.AppendLine("<td style='width:14%;'><b>Patient</b></td>");
            sbLines.AppendLine("<td style='width:8%;'><b>Code</b></td>");
            sbLines.AppendLine("<td style='width:8%;'><b>ICD10</b></td>");
            sbLines.AppendLine("<td style='width:17%;'><b>Description</b></td>");
            sbLines.AppendLine("<td style='width:5%;'><b>P.O.S</b></td>");
            sbLines.AppendLine("<td style='width:5%;'><b>NAPPI</b></td>");
            sbLines.AppendLine("<td style='text-align:center;width:5%;'><b>Qty</b></td>");
            sbLines.AppendLine("<td style='text-align:right;width:8%;'><b>Med-Liable</b></td>");
            sbLines.AppendLine("<td style='text-align:right;width:8%;'><b>Pnt-Liable</b></td>");
            sbLines.AppendLine("<td style='text-align:right;width:8%;'><b>Amount</b></td>");
            sbLines.AppendLine("<td style='text-align:right;width:8%;'><b>Balance</b></td>");
            sbLines.AppendLine("</tr>");

            // The same PA/CA filter as in the trimming step, so actCnt matches the count used
            // further down for the last-line check.
            foreach (oAccount act in accountList) if (act.procedureType != "PA" && act.procedureType != "CA") //Don't want to print claim or payment assist lines on account
            {
                actCnt++;
                sl = true;

                // check the start date against the date of the account lines
                if (act.dateOfService.Date > statementDate.Date)
                    sl = false;

                // Totals are added before the date and visibility checks, so future-dated and
                // hidden lines are still included in the totals row.
                patTot += act.liablePat;
                medTot += act.liableMed;

                if (!includeHidden)
                    if (!act.isVisible)
                        sl = false;

                // Lines dated on or before statementDate minus balforward days are not printed one
                // by one. Their running balance is carried in runBal instead. Example: statement
                // date 31/03 with balforward 30 gives a cut-off of 01/03, so a line dated 01/03 is
                // folded into the brought-forward amount.
                if (bbfFlg)
                {
                    if (sl)
                    {
                        // While actLine is 0 no line has been printed yet, so the cut-off is fixed
                        // before the first visible line and keeps that value from then on.
                        if (actLine == 0)
                            bbfDate = statementDate.AddDays(-bbfAmt);

                        // check the account line is more than BBF date
                        if (act.dateOfService.Date <= bbfDate.Date)
                        {
                            // The lines are in date order, so the last folded line's running
                            // balance is the balance at the cut-off.
                            runBal = act.runningBal;
                            sl = false;
                            // last line and balance not zero
                            if (actCnt == accountList.Cast<oAccount>().Count(a => a.procedureType != "PA" && a.procedureType != "CA")
                                && Decimal.Round(runBal, 2) != 0)
                            {
                                sbLines.AppendLine("<tr>");
                                sbLines.AppendLine("<td></td>");
                                sbLines.AppendLine("<td></td>");
                                sbLines.AppendLine("<td></td>");
                                sbLines.AppendLine("<td></td>");
                                sbLines.AppendLine("<td>Balance brought forward</td>");
                                sbLines.AppendLine("<td style='text-align:center;'></td>");
                                sbLines.AppendLine("<td style='text-align:right;'></td>");
                                sbLines.AppendLine("<td style='text-align:right;'></td>");
                                sbLines.AppendLine("<td style='text-align:right;'></td>");
                                sbLines.AppendLine("<td style='text-align:right;'>" + utils.returnFormattedDecimal(Convert.ToString(Decimal.Round(runBal, 2)), false).Replace("\u00A0", ",") + "</td>");
                                sbLines.AppendLine("</tr>");
                            }
                        }
                    }
                }

                if (sl) //Only show lines less than or equal to procedureDate
                {
                    actLine++;

                    // balance brought forward and balance not zero
                    if (bbfFlg && actLine == 1
                        && Decimal.Round(runBal, 2) != 0)
                    {
                        sbLines.AppendLine("<tr>");
                        sbLines.AppendLine("<td></td>");
                        sbLines.AppendLine("<td></td>");
                        sbLines.AppendLine("<td></td>");
                        sbLines.AppendLine("<td></td>");
                        sbLines.AppendLine("<td>Balance brought forward</td>");
                        sbLines.AppendLine("<td style='text-align:center;'></td>");
                        sbLines.AppendLine("<td style='text-align:right;'></td>");
                        sbLines.AppendLine("<td style='text-align:right;'></td>");
                        sbLines.AppendLine("<td style='text-align:right;'></td>");
                        sbLines.AppendLine("<td style='text-align:right;'></td>");
                        sbLines.AppendLine("<td style='text-align:right;'></td>");
                        sbLines.AppendLine("<td style='text-align:right;'>" + utils.returnFormattedDecimal(Convert.ToString(Decimal.Round(runBal, 2)), false).Replace("\u00A0", ",") + "</td>");
                        sbLines.AppendLine("</tr>");
                    }

                    // Closes the table and opens a new one with a forced page break and fresh
                    // headers before printed lines lineCount, 2×, 3×, 4× and 5× lineCount.
                    // Example: with lineCount 20, breaks come before the 20th, 40th, 60th, 80th
                    // and 100th printed lines, and there are none after that. A lineCount of 0
                    // never matches, because actLine is at least 1 here.
                    if (actLine == lineCount
                        || actLine == (lineCount * 2)
                        || actLine == (lineCount * 3)
                        || actLine == (lineCount * 4)
                        || actLine == (lineCount * 5))
                    {
                        sbLines.AppendLine("</table> ");
                        sbLines.AppendLine("<div style=\"page-break-before: always;\"></div>");
                        sbLines.AppendLine("<table cellpadding='1' cellspacing='0' border='1' style='width:100%; border: 1px solid #000000;'> ");
                        //Headers for next page...
                        sbLines.AppendLine("<tr style='background-color: #F0F0F0;'>");
                        sbLines.AppendLine("<td style='width:6%;'><b>Date</b></td>");
                        sbLines.AppendLine("<td style='width:14%;'><b>Patient</b></td>");
                        sbLines.AppendLine("<td style='width:8%;'><b>Code</b></td>");
                        sbLines.AppendLine("<td style='width:8%;'><b>ICD10</b></td>");
                        sbLines.AppendLine("<td style='width:17%;'><b>Description</b></td>");
                        sbLines.AppendLine("<td style='width:5%;'><b>P.O.S</b></td>");
                        sbLines.AppendLine("<td style='width:5%;'><b>NAPPI</b></td>");
                        sbLines.AppendLine("<td style='text-align:center;width:5%;'><b>Qty</b></td>");
                        sbLines.AppendLine("<td style='text-align:right;width:8%;'><b>Med-Liable</b></td>");
                        sbLines.AppendLine("<td style='text-align:right;width:8%;'><b>Pnt-Liable</b></td>");
                        sbLines.AppendLine("<td style='text-align:right;width:8%;'><b>Amount</b></td>");
                        sbLines.AppendLine("<td style='text-align:right;width:8%;'><b>Balance</b></td>");
                        sbLines.AppendLine("</tr>");
                    }

                    // An asterisk after the service date marks a line whose claim has been sent.
                    sbLines.AppendLine("<tr>");
                    //procedureDate
                    if (act.claimSent)
                        sbLines.AppendLine("<td>" + act.dateOfService.ToString("dd-MMM-yy") + "*</td>");
                    else
                        sbLines.AppendLine("<td>" + act.dateOfService.ToString("dd-MMM-yy") + "</td>");
                    //patientCode
                    patNam = string.Empty;
                    // The patient text is assembled as code, title, name, surname and then the
                    // birth date. The date is only added when its year is after 1901, so an unset
                    // or placeholder date is left out.
                    patNam = act.patientName;
                    if (act.patientTitle != string.Empty)
                        patNam = act.patientTitle + " " + patNam;
                    if (act.patientCode != string.Empty)
                        patNam = act.patientCode + " " + patNam;
                    if (act.patientSurname != string.Empty)
                        patNam = patNam + " " + act.patientSurname;
                    if (act.birthDate.Year > 1901)
                        patNam = patNam + " (D.O.B: " + act.birthDate.ToString("dd/MM/yyyy") + ")";
                    sbLines.AppendLine("<td>" + patNam + "</td>");


                    //procedureCode
                    if (act.modifier1 != string.Empty)
                    {
                        sbLines.AppendLine("<td>");

                        sbLines.AppendLine(act.modifier1);
                        switch (act.modifier1)
                        {
                            case "0008":
                            case "0009":
                            case "0011":
                                sbLines.AppendLine(" (" + act.modifier2 + ")");
                                break;
                            case "0018":
                                sbLines.AppendLine(" (H" + act.modifier2 + " W" + act.modifier3 + ")");
                                break;
                        }
                        sbLines.AppendLine("</td>");
                    }
                    else if (act.consumableCode.Trim() == string.Empty)
                    {
                        if (act.procedureCode.Contains(" "))
                        {
                            sbLines.AppendLine("<td>" + act.procedureCode.Remove(act.procedureCode.IndexOf(' ')) + "</td>");
                        }
                        else
                        {
                            sbLines.AppendLine("<td>" + act.procedureCode + "</td>");
                        }
                    }
                    else
                    {
                        sbLines.AppendLine("<td>" + act.consumableCode + "</td>");
                    }

                    //icd codes
                    sbLines.AppendLine("<td>");
                    // Diagnosis codes are joined with " / ". If icd1 is empty but later codes are
                    // present, the cell begins with a separator.
                    if (act.icd1 != String.Empty)
                        sbLines.AppendLine(" " + act.icd1);
                    if (act.icd2 != String.Empty)
                        sbLines.AppendLine(" / " + act.icd2);
                    if (act.icd3 != String.Empty)
                        sbLines.AppendLine(" / " + act.icd3);
                    if (act.icd4 != String.Empty)
                        sbLines.AppendLine(" / " + act.icd4);
                    if (act.icd5 != String.Empty)
                        sbLines.AppendLine(" / " + act.icd5);
                    if (act.externalCause != String.Empty)
                        sbLines.AppendLine(" / " + act.externalCause);
                    sbLines.AppendLine("</td>");

                    //procedureDescription
                    if (act.modifier1 != String.Empty)
                    {
                        // Modifier "0011" replaces the description with fixed emergency text. Any
                        // other modifier prefixes the description with the procedure code.
                        if (act.modifier1 == "0011")
                            sbLines.AppendLine("<td style='vertical-align:top;'>" + act.modifier1 + "- Emergency Procedure");
                        else
                            sbLines.AppendLine("<td style='vertical-align:top;'>" + act.procedureCode + "-" + utils.stripSpecialCharacters(act.procedureDescription));
                    }
                    else
                        sbLines.AppendLine("<td style='vertical-align:top;'>" + utils.stripSpecialCharacters(act.procedureDescription));
                    if (act.modifier4 != String.Empty)
                        sbLines.AppendLine(" " + act.modifier4);
                    sbLines.AppendLine("</td>");

                    sbLines.AppendLine("<td style='vertical-align:top;'>");
                    sbLines.AppendLine(act.placeOfService.ToString());
                    sbLines.AppendLine("</td>");

                    sbLines.AppendLine("<td style='vertical-align:top;'>");
                    sbLines.AppendLine(act.procedureNAPPI);
                    sbLines.AppendLine("</td>");

                    sbLines.AppendLine("<td style='text-align:center;'>" + act.qty + "</td>");

                    //liableMed
                    sbLines.AppendLine("<td style='text-align:right;'>" + utils.returnFormattedDecimal(Convert.ToString(Decimal.Round(act.liableMed, 2)), false).Replace("\u00A0", ",") + "</td>");

                    //liablePat
                    sbLines.AppendLine("<td style='text-align:right;'>" + utils.returnFormattedDecimal(Convert.ToString(Decimal.Round(act.liablePat, 2)), false).Replace("\u00A0", ",") + "</td>");

                    //Amount
                    sbLines.AppendLine("<td style='text-align:right;'>" + utils.returnFormattedDecimal(Convert.ToString(Decimal.Round(act.amount, 2)), false).Replace("\u00A0", ",") + "</td>");

                    //Balance
                    sbLines.AppendLine("<td style='text-align:right;'>" + utils.returnFormattedDecimal(Convert.ToString(Decimal.Round(act.runningBal, 2)), false).Replace("\u00A0", ",") + "</td>");

                    sbLines.AppendLine("</tr>");
                }
            }

            // The totals row lines up with the twelve header columns: four blank cells, a
            // three-column label, a blank cell, the two liability totals, and two blank cells.
            sbLines.AppendLine("<tr>");
            sbLines.AppendLine("<td></td>");
            sbLines.AppendLine("<td></td>");
            sbLines.AppendLine("<td></td>");
            sbLines.AppendLine("<td></td>");
            sbLines.AppendLine("<td colspan=\"3\">Total patient/med aid liable</td>");
            sbLines.AppendLine("<td></td>");
            //liableMed
            sbLines.AppendLine("<td style='text-align:right;'>" + utils.returnFormattedDecimal(Convert.ToString(Decimal.Round(medTot, 2)), false).Replace("\u00A0", ",") + "</td>");

            //liablePat
            sbLines.AppendLine("<td style='text-align:right;'>" + utils.returnFormattedDecimal(Convert.ToString(Decimal.Round(patTot, 2)), false).Replace("\u00A0", ",") + "</td>");

            //Amount
            sbLines.AppendLine("<td style='text-align:right;'></td>");

           //Balance
            sbLines.AppendLine("<td style='text-align:right;'></td>");

            sbLines.AppendLine("</tr>");

            sbLines.AppendLine("</table> ");
        }
        catch (Exception ex)
        {
            // On failure the error is logged and a redirect to /error is queued without ending the
            // response. Whatever markup was built up to that point is still returned.
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
        return sbLines.ToString();
    }
    /// <summary>
    /// Fills Account with a fixed sample patient. The user id comes from the session user when one
    /// exists, otherwise from a new oUser.
    /// </summary>
    private void CreateTestAccount()
    {
        oUser user = new oUser();
        if (utils.verifySession("user"))
            user = (oUser)Session["user"];

        oAccount account = new oAccount();
        account.surfaceItemId = 1;
        account.name = "Test";
        account.surname = "Patient";
        account.title = "Mr";
        account.initials = "TP";
        account.idNumber = "0000000000000";
        account.birthDate = new DateTime(1980, 01, 29);
        account.patientCode = "01";
        account.gender = "M";
        account.planCode = "DISC";
        account.medCode = "DISC";
        account.userId = user.recId;
        Account = account;
    }
    /// <summary>
    /// Resets the billing entry fields and the fee list to their defaults so the next billing line
    /// starts empty.
    /// </summary>
    private void ClearPostings()
    {
        try
        {
            txtBillingCode.Text = string.Empty;
            BindFees("", "");
            txtBillingQty.Text = "1";
            txtBillingUnitPrice.Text = "0.00";
            txtBillingTotal.Value = "0.00";
            txtBillingLiablePat.Text = "0.00";
            txtBillingLiableScheme.Text = "0.00";

            ddBillingModifier.SelectedValue = "";

            List<string> modList = new List<string>();
            if (utils.verifySession("modList"))
                modList = (List<string>)Session["modList"];
            List<string> modListUpd = new List<string>();
            // Keeps only modifier entries that are longer than three characters and whose first
            // four characters are not "0011". Every other entry is dropped from the session list.
            foreach (string mod in modList)  // don't delete the emergency indicator
                if (mod.Length > 3 && mod.Substring(0, 4) != "0011")
                    modListUpd.Add(mod);
            // When nothing is left, the session key is set to null rather than to an empty list.
            if (modListUpd.Count > 0)
                Session["modList"] = modListUpd;
            else
                Session["modList"] = null;

            BindModList();
            btnMods.Enabled = false;
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the repeater to the session modifier list, or to an empty list, so the repeater is
    /// cleared when no modifiers are stored.
    /// </summary>
    private void BindModList()
    {
        List<string> modList = new List<string>();
        if (utils.verifySession("modList"))
            modList = (List<string>)Session["modList"];
        rptModifier.DataSource = modList;
        rptModifier.DataBind();
    }
    /// <summary>
    /// Builds the statement PDF for the current Account and returns whether the conversion
    /// succeeded. The folder and file name are passed back through the ref parameters so the caller
    /// can attach the file elsewhere. Without an account it queues a redirect to /home and returns
    /// false.
    /// </summary>
    private bool CreateStatement(ref string statementPath, ref string statementFile)
    {
        Boolean retVal = false;

        if (Account != null)
        {
            String header = String.Empty;
            String body = String.Empty;

            oAccount account = Account;
            //get practice
            oPractice prac = new oPractice();
            // Loads every billing line for the account, ordered by service date and then sequence.
            // Both BuildAccountLines and the practice lookup use this list.
            ArrayList actL = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", account.surfaceItemId.ToString(), "dateOfService,sequence", "pal_", false);
            // For each line, the first practice matching its practiceNo is taken. The outer loop
            // keeps going, so the practice found for the last matching line is the one used. If no
            // practice matches, the blank oPractice remains.
            foreach (oAccount accl in actL)
                foreach (oPractice pracl in xData.GetTypedByCriteriaSpecific("recId", typeof(oPractice), "recId", accl.practiceNo.ToString(), "", "pal_", false))
                {
                    prac = pracl;
                    break;
                }

            //get template
            foreach (oTemplate templ in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)pNums.TemplateType.invoice).GetHashCode().ToString(), "templateName", "pal_", false))
                if (templ.templateName.ToLower().Contains("header"))
                    header = templ.templateContent;
                else if (templ.templateName.ToLower().Contains("body"))
                    body = templ.templateContent;

            //bind header and builage body
            DateTime statementDate = utils.formatStringToDate(txtStatementDate.Value);

            // Line breaks in the postal address become <br/> so that the address keeps its lines
            // once merged into the HTML header.
            account.postalAddress = account.postalAddress.Replace("\n", "<br/>");

            if (prac.vatNum == string.Empty)
                prac.vatNum = "N/A";

            // Practice fields are merged before account fields, so placeholders are filled by the
            // practice first.
            utils.MergeHTMData(ref header, utils.BuildFieldCodeList(prac, true));
            utils.MergeHTMData(ref header, utils.BuildFieldCodeList(account, true));
            header = header.Replace("{Heading}", "Statement");
            header = header.Replace("{Date}", statementDate.ToString("yyyy/MM/dd"));
            header = header.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);

            // The statement options come from the form. Int32.Parse throws on empty or non-numeric
            // text in the day or line-count fields, and that exception is not caught in this
            // method.
            body = body.Replace("{AccountLines}", BuildAccountLines(actL, Int32.Parse(txtBBF.Value), statementDate, chkShowHidden.Checked, Int32.Parse(txtLineCount.Value), chkLatZero.Checked));


            //function to include total balance
            Decimal balance = xData.GetAccountBalance(account.surfaceItemId, false);
            if (body.Contains("{Balance}"))
                body = body.Replace("{Balance}", utils.returnFormattedDecimal(Convert.ToString(balance), true));
            else
            {
                // Treats the balance as VAT-inclusive and splits it. Example: a balance of 115 at
                // a VAT rate of 15 gives 100 excluding VAT and 15 VAT. This path is used only when
                // the body has no {Balance} placeholder.
                Decimal exVATBalance = (100.00m / (100.00m + (decimal)prac.vatRate)) * balance;
                Decimal VATBalance = balance - ((100.00m / (100.00m + (decimal)prac.vatRate)) * balance);

                body = body.Replace("{ExclBalance}", utils.returnFormattedDecimal(Convert.ToString(exVATBalance), true));
                body = body.Replace("{VATBalance}", utils.returnFormattedDecimal(Convert.ToString(VATBalance), true));
                body = body.Replace("{InclBalance}", utils.returnFormattedDecimal(Convert.ToString(balance), true));
            }

            //merge bodies and generate pdf
            String pMessage = String.Empty;
            // A patient message block is added only when the email message box has text. Otherwise
            // the placeholder is removed.
            if (txtEmailBodyMessage.Value != String.Empty)
            {
                pMessage = "<strong>For Attention " + account.patientName + " " + account.patientSurname + "</strong><br/>";
                pMessage += txtEmailBodyMessage.Value;
            }
            body = body.Replace("{PatientMessage}", pMessage);

            // The file name contains the account id and a timestamp that goes down to the minute
            // on a 12-hour clock, so two runs in the same minute produce the same name.
            statementFile = "Statement_" + account.surfaceItemId + "_" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm") + ".pdf";
            statementPath = Server.MapPath("~/upload/documents/");
            utils.validateFolder(statementPath);

            retVal = utils.ConvertHTMLToPDFFile(body, statementPath + statementFile, true, header, "");
        }
        else
            Response.Redirect("/home", false);

        return retVal;
    }
    /// <summary>
    /// Saves a system note and then attaches a copy of the statement file to it. The note's new
    /// recId serves as the attachment's entity id, its file name prefix and its folder name, so the
    /// note must be saved first. Failures are logged only, with no redirect.
    /// </summary>
    private void AddCreateStatementNote(Int32 noteEntityId, String noteTitle, String noteCaption, String statementPath, String statementFile)
    {
        try
        {
            //create note
            oNote note = new oNote();
            note.moduleId = ((int)pNums.Module.account).GetHashCode();
            note.typeId = ((int)pNums.NoteType.system).GetHashCode();
            note.entityId = noteEntityId;
            note.title = noteTitle;
            note.caption = noteCaption;
            note.dateSaved = System.DateTime.Now;
            note.userIdSaved = ((oUser)Session["user"]).recId;
            note.isActive = true;
            note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", false);

            //save to note Attachment
            oAttachment tAttachment = new oAttachment();
            tAttachment.dateSaved = System.DateTime.Now;
            tAttachment.display = note.title;
            tAttachment.entityId = note.recId;
            // The attachment keeps the statement's extension: everything from its first dot, for
            // example ".pdf", follows a random nine-character part.
            tAttachment.fileName = tAttachment.entityId + "_" + utils.RandomString(9, true) + statementFile.Substring(statementFile.IndexOf("."),statementFile.Length - statementFile.IndexOf("."));
            tAttachment.folderName = "note/" + note.recId;
            tAttachment.isActive = true;
            tAttachment.moduleId = ((int)pNums.Module.note).GetHashCode();
            tAttachment.typeId = ((int)pNums.AttachmentType.pdf).GetHashCode();
            tAttachment.userIdSaved = note.userIdSaved;

            //copy file from static to client
            String sNoteFolder = Server.MapPath("~/upload/" + tAttachment.folderName + "/");
            utils.validateFolder(sNoteFolder);
            // The file is copied before the attachment record is saved, so a failed copy leaves
            // the note without an attachment record.
            File.Copy(statementPath + statementFile, sNoteFolder + tAttachment.fileName);

            //save attachment
            tAttachment.recId = xData.SaveTyped("recId", typeof(oAttachment), tAttachment, "pal_", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
        }
    }
    /// <summary>
    /// Saves an account-claim note against the given entity. There is no attachment, and failures
    /// are logged only.
    /// </summary>
    private void AddClaimNote(Int32 noteEntityId, String noteTitle, String noteCaption)
    {
        try
        {
            //create note
            oNote note = new oNote();
            note.moduleId = ((int)pNums.Module.account).GetHashCode();
            note.typeId = ((int)pNums.NoteType.accountclaim).GetHashCode();
            note.entityId = noteEntityId;
            note.title = noteTitle;
            note.caption = noteCaption;
            note.dateSaved = System.DateTime.Now;
            note.userIdSaved = ((oUser)Session["user"]).recId;
            note.isActive = true;
            note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
        }
    }
    /// <summary>
    /// Without an account in the session the method returns before anything is bound. On first load
    /// SetupControl binds everything. On postbacks only the client-side load options are run again.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Account is refreshed from the session on every request, so later handlers see the
            // stored account.
            if (utils.verifySession("account"))
                Account = (oAccount)Session["account"];
            else
                return;

            oAccount acc = Account;

            PopulatePageFormValues(ref acc);

            if (!Page.IsPostBack)
                SetupControl(acc);
            else
                ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Clears the session state for billing lines, modifiers and payment allocation, and re-enables
    /// the payment inputs. Profile data is pushed onto existing lines before the account is bound,
    /// so the bound data reflects it.
    /// </summary>
    private void SetupControl(oAccount acc)
    {
        Session["billingLines"] = null;
        Session["modList"] = null;
        Session["AllocPayment"] = null;
        txtPaymentDate.Disabled = false;
        ddPaymentDoctor.Enabled = true;
        ddPaymentMethod.Enabled = true;
        txtPaymentAmount.Disabled = false;
        UpdateAccountDataFromProfile(acc);
        BindAccountData(acc);
        BindTariffs(acc);
        BindFees("", "");
        BindModifiers();
        BindDoctors();
        BindServiceSites();
        BindICD10s();
        // Date fields default to today in dd/MM/yyyy, the same format the client datepicker is set
        // to.
        txtBillingDate.Value = DateTime.Now.ToString("dd/MM/yyyy");
        txtPaymentDate.Value = DateTime.Now.ToString("dd/MM/yyyy");
        txtPaymentAssistDate.Value = DateTime.Now.ToString("dd/MM/yyyy");
        txtStatementDate.Value = DateTime.Now.ToString("dd/MM/yyyy");

        //validate the user is not intern read only
        if (utils.verifySession("user"))
        {
            oUser user = (oUser)Session["user"];
            // The action area is shown only to users of the system-user type.
            if (user.userType == ((int)pNums.UserType.systemuser).GetHashCode())
                divActions.Visible = true;
            else
                divActions.Visible = false;

            // The "Journal" transaction type is removed for each access record of this user that
            // does not allow credit.
            foreach (oUserAccess userAccess in xData.GetTypedByCriteriaSpecific("recId", typeof(oUserAccess), "userId", user.recId.ToString(), "", "pal_", false))
                if (!userAccess.allowCredit)
                    ddTransactionType.Items.Remove(ddTransactionType.Items.FindByText("Journal"));
        }
    }
    /// <summary>
    /// Copies the account's patient, member, medical-aid and injury-on-duty details onto each
    /// stored line the query returns for this account, where both query flag fields equal 1, and
    /// saves each line.
    /// </summary>
    private void UpdateAccountDataFromProfile(oAccount acc)
    {
        // SAVE TO ALL EXISTING BILLING LINES
        foreach (oAccount act in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,isVisible,claimSend", acc.surfaceItemId.ToString() + ",1,1", "", "pal_", false))
        {
            // do not update a line where NAPPI/Diag has already been verified
            if (act.claimSent)
            {
                bool verified = false;
                // Only the newest claim response is checked (ordered recId DESC, with a break
                // after the first). A line whose newest response has either of the two listed code
                // values is left unchanged.
                foreach (oMSClaimResponse rsp in xData.GetTypedByCriteriaSpecific("recId", typeof(oMSClaimResponse), "claimRefNo", act.invoiceNo.ToString(), "recId DESC", "pal_", false))
                {
                    if (rsp.respondingParty == "02"
                        || rsp.msDeliveryTypeInd == "03")
                    {
                        verified = true;

                    }
                    break;
                }
                if (verified) continue;
            }
            act.title = acc.title;
            act.name = acc.name;
            act.surname = acc.surname;
            act.initials = acc.initials;
            act.idNumber = acc.idNumber;
            act.gender = acc.gender;
            act.postalAddress = acc.postalAddress;
            act.birthDate = acc.birthDate;
            act.email = acc.email;
            act.patientNumber = acc.patientNumber;
            act.patientTitle = acc.patientTitle;
            act.patientName = acc.patientName;
            act.patientSurname = acc.patientSurname;
            act.patientInitials = acc.patientInitials;
            act.medAidNumber = acc.medAidNumber;
            act.patientCode = acc.patientCode;
            act.medCode = acc.medCode;
            act.medAidName = acc.medAidName;
            act.iodEmployerName = acc.iodEmployerName;
            act.iodEmployerRegNo = acc.iodEmployerRegNo;
            act.iodEmployeeNo = acc.iodEmployeeNo;
            act.isIOD = acc.isIOD;
            act.iodRefNo = acc.iodRefNo;
            xData.UpdateTyped("recId", act.recId.ToString(), typeof(oAccount), act, "pal_", false);
        }
    }
    /// <summary>
    /// Prepares and opens the billing dialog. It fills the referring doctor from the newest line
    /// that has one, then registers scripts that open the modal, set up the datepickers and run
    /// setLoadOptions again. upBilling.Update refreshes the panel in a partial postback.
    /// </summary>
    protected void btnNewBilling_Click(object sender, EventArgs e)
    {
        try
        {
            BindBillingLines();

            if (Account != null)
            {
                //reinforce the doctor on the account
                oAccount acc = Account;
                // Lines are read newest first. A referring doctor number of "0" or empty counts as
                // none.
                foreach (oAccount accB in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", acc.surfaceItemId.ToString(), "recId DESC", "pal_", false))
                    if (accB.referringDocNo != "0" && accB.referringDocNo != string.Empty)
                    {
                        txtRefDocNo.Text = accB.referringDocNo;
                        txtRefDocName.Text = accB.referringDoctor;
                        break;
                    }
            }

            txtBillingCode.Focus();
            pnlResultBilling.Visible = false;

            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "myBillingModal", "$('#modBilling').modal();", true);
            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "billingPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
            upBilling.Update();
        }
        catch (Exception ex)
        {
            // These handlers pass 0 instead of the session user when logging.
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the transaction dialog in a reset state. Transaction types are bound before "Payment"
    /// is selected, and payment methods are bound after that, so the methods match the selected
    /// type.
    /// </summary>
    protected void lnkNewPayment_Click(object sender, EventArgs e)
    {
        try
        {
            BindBillingsToAllocate();

            BindTransactionTypes();
            if(ddTransactionType.Items.FindByText("Payment")!=null)
                ddTransactionType.SelectedIndex = ddTransactionType.Items.IndexOf(ddTransactionType.Items.FindByText("Payment"));
            BindPaymentMethods(ddTransactionType.SelectedValue);

            ddPaymentMethod.Focus();

            pnlResultPayment.Visible = false;
            //clear fields
            txtPaymentAmount.Value = "0.00";
            // Clearing any payment allocation in progress and re-enabling the inputs starts each
            // new transaction unlocked.
            Session["AllocPayment"] = null;
            txtPaymentDate.Disabled = false;
            ddPaymentDoctor.Enabled = true;
            ddPaymentMethod.Enabled = true;
            txtPaymentAmount.Disabled = false;
            btnTakePayment.Text = "Process Transaction";
            lblPaymentHeading.Text = "New Transaction";
            upPayment.Update();
            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "myPaymentModal", "$('#modPayment').modal();", true);
            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "paymentPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Hides any earlier statement result and opens the statement dialog with its datepicker.
    /// </summary>
    protected void lnkStatement_Click(object sender, EventArgs e)
    {
        try
        {
            pnlResultStatement.Visible = false;

            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "myStatementModal", "$('#modStatement').modal();", true);
            ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "statementPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The account history and assisted billings panels are mutually exclusive. Each of the two
    /// handlers shows one panel and hides the other.
    /// </summary>
    protected void lnkAccountHistory_Click(object sender, EventArgs e)
    {
        try
        {
            pnlAccountHistory.Visible = true;
            pnlAssistedBillings.Visible = false;
            upAccounts.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkAssistedBillings_Click(object sender, EventArgs e)
    {
        try
        {
            pnlAccountHistory.Visible = false;
            pnlAssistedBillings.Visible = true;
            upAccounts.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
}
