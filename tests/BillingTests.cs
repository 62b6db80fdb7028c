/*
 * Tests patient billing by building a patient with its own reference data and driving the account
 * enquiry page, then reading the pal_Account rows back with SQL. Open saves every code and name
 * with a random eight-character tag t, so rows from earlier runs never match; the shared modifier
 * codes are inserted only when missing. Some tests build bills through the page (Click, PostBack,
 * Async); others write finalised ledger rows directly with Line and check how the page edits,
 * pays, credits and totals them. Expected amounts are traced from the tariff rates Open saves and
 * are compared with xData.GetAccountBalance through Balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using framework_business;
using Xunit;

namespace palette.tests
{
    /// <summary>patient billing: the account enquiry of a patient item, opened through the surface's Debtors button</summary>
    public class BillingTests
    {
        /// <summary>a patient with the reference data of a bill, and a staff member on the patient's account page</summary>
        internal class Patient
        {
            /// <summary>
            /// t is the run tag appended to every code and name Open creates; plan is the tariff
            /// plan code the rates hang on.
            /// </summary>
            public string t, plan;
            /// <summary>
            /// item is the surface item recId that every ledger row uses as surfaceItemId; doctor
            /// and assistant are pal_Doctor recIds.
            /// </summary>
            public int item, doctor, assistant;
            /// <summary>
            /// Left signed in as staff on /pages/enquiry for this patient.
            /// </summary>
            public Browser b;
        }

        /// <summary>
        /// Turns alternating name, value arguments into form fields, e.g. F("a","1","b","2") gives
        /// a=1, b=2; a repeated name keeps its last value, and a trailing name with no value throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static Dictionary<string, string> F(params string[] pairs)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) d[pairs[i]] = pairs[i + 1];
            return d;
        }

        private static object Q(string sql, params object[] args) { return Db.Scalar(sql, args); }

        /// <summary>procedures A (surgical, default ICD Y), B and C priced by the plan (out of / in hospital), the modifiers, ICD-10 codes X (external cause) and Y</summary>
        internal static Patient Open(string member = null, params string[] blank)
        {
            // The first eight hex characters of a new Guid, enough to keep this run's codes apart
            // from others.
            Patient p = new Patient { t = Guid.NewGuid().ToString("N").Substring(0, 8) };
            string t = p.t;
            int practice = xData.SaveTyped("recId", typeof(oPractice), new oPractice { vatNum = "VAT" + t, vatRate = 15 });
            p.doctor = xData.SaveTyped("recId", typeof(oDoctor), new oDoctor { title = "Dr", initials = "D", surname = "Doc" + t, BHFRegNo = "BHF" + t, practiceId = practice, isMember = true });
            // The assistant's registration "AS"+t is what the modifier form copies into
            // txtModAssistantRegistration when this doctor is chosen.
            p.assistant = xData.SaveTyped("recId", typeof(oDoctor), new oDoctor { title = "Dr", initials = "A", surname = "Assist" + t, BHFRegNo = "AS" + t, practiceId = practice, isMember = true, isAssistant = true, assistantType = 2 });
            p.plan = "TP" + t;
            xData.SaveTyped("recId", typeof(oTariffPlan), new oTariffPlan { code = p.plan, name = "Plan " + t });
            // The scheme links the plan to the patient, whose scheme-name field below holds
            // "MS"+t; the pricing assertions expect the form to use this plan's rates.
            xData.SaveTyped("recId", typeof(oMedicalScheme), new oMedicalScheme { code = "MS" + t, name = "Scheme " + t, planCode = p.plan, email = "scheme" + t + "@palette.example" });
            // Each tuple is code, in-hospital rate, out-of-hospital rate: A bills 100 at place of
            // service 11 and 150 at 21, as the pricing test checks. Only A gets a default ICD-10
            // code (Y).
            foreach (var r in new[] { Tuple.Create("A", 150m, 100m), Tuple.Create("B", 200m, 120m), Tuple.Create("C", 90m, 80m) })
            {
                xData.SaveTyped("recId", typeof(oProcedure), new oProcedure { code = r.Item1 + t, description = r.Item1 + "-procedure " + t, icd1 = r.Item1 == "A" ? "Y" + t : "" });
                xData.SaveTyped("recId", typeof(oTariffRate), new oTariffRate { planCode = p.plan, procedureCode = r.Item1 + t, iHRate = r.Item2, oHRate = r.Item3 });
            }
            // The modifier codes carry no tag, so they are shared across runs and saved only when
            // no row has the code yet; Item2 is the value stored in the modifier field.
            foreach (var m in new[] { Tuple.Create("0005", 0m), Tuple.Create("0008", 20m), Tuple.Create("0009", 20m), Tuple.Create("0011", 0m), Tuple.Create("0018", 50m) })
                if (Convert.ToInt64(Q("SELECT COUNT(*) FROM pal_Procedure WHERE code=@0", m.Item1)) == 0)
                    xData.SaveTyped("recId", typeof(oProcedure), new oProcedure { code = m.Item1, description = "Modifier " + m.Item1, codeType = 2, modifier = m.Item2 });
            // X is flagged external, which is why a line coded with X is posted with an external
            // cause in the pricing test.
            xData.SaveTyped("recId", typeof(oICD10), new oICD10 { icdCode = "X" + t, icdDescription = "Fall " + t, isExternal = true, isActive = true });
            xData.SaveTyped("recId", typeof(oICD10), new oICD10 { icdCode = "Y" + t, icdDescription = "Pain " + t, isActive = true });

            // a patient surface with the field names the surface reads the account from, and a Debtors field
            int surface = xData.SaveTyped("recId", typeof(oSurface), new oSurface { surface = "Patients " + t, name = "Patients" + t, isActive = true });
            // seq runs across every field added, so fields keep their creation order; add returns
            // the new field's recId and shows the text after the last underscore, e.g. "Surname".
            int seq = 0;
            Func<int, int, string, bool, int> add = (type, parent, name, grid) => xData.SaveTyped("recId", typeof(oSurfaceField), new oSurfaceField
            { surfaceId = surface, surfaceFieldTypeId = type, parentId = parent, surfaceFieldName = name, surfaceFieldDisplay = name.Substring(name.LastIndexOf('_') + 1), sequence = ++seq, isGrid = grid, isActive = true });
            // Fields nest by parentId: the tab (type 1) under 0, groups (type 2) under the tab,
            // value fields (type 3) under their group.
            int tab = add(1, 0, "PatientInformation", false);
            Dictionary<string, string> values = new Dictionary<string, string> {
                { "PatientInformation_PatientDetails_FirstNames", "Thandi" }, { "PatientInformation_PatientDetails_Surname", "Nkosi" + t }, { "PatientInformation_PatientDetails_Title", "Ms" },
                { "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames", "Sipho" },
                { "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Surname", "Nkosi" + t },
                { "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Title", "Mr" },
                { "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmailAddress", "payer" + t + "@palette.example" },
                { "PatientInformation_MedicalAidIfapplicable_MedicalAidSchemeName", "MS" + t }, { "PatientInformation_MedicalAidIfapplicable_MembershipNumber", member ?? "M" + t } };
            // Each blank name is set to empty, and a name not in the dictionary, such as
            // DateofBirth, is added, so that field is created with an empty value.
            foreach (string name in blank) values[name] = "";
            Dictionary<string, int> groups = new Dictionary<string, int>();
            p.item = xData.SaveTyped("recId", typeof(oSurfaceItem), new oSurfaceItem { surfaceId = surface, isActive = true, dateCreated = DateTime.Now });
            foreach (KeyValuePair<string, string> v in values)
            {
                // The group is the key up to its last underscore, e.g.
                // "PatientInformation_PatientDetails"; each group field is created once, the first
                // time a key of it appears.
                string group = v.Key.Substring(0, v.Key.LastIndexOf('_'));
                if (!groups.ContainsKey(group)) groups[group] = add(2, tab, group, false);
                // Patient detail fields other than Title are saved as grid fields, so the surname
                // can appear in the canvas row that RowLink looks up below.
                int field = add(3, groups[group], v.Key, v.Key.StartsWith("PatientInformation_PatientDetails_") && !v.Key.EndsWith("Title"));
                xData.SaveTyped("recId", typeof(oSurfaceFieldData), new oSurfaceFieldData { surfaceId = surface, surfaceItemId = p.item, surfaceFieldID = field, surfaceFieldValueChar = v.Value });
            }
            add(22, tab, "PatientInformation_Account", false);
            xData.SaveTyped("recId", typeof(oSurfaceGridOptions), new oSurfaceGridOptions { surfaceId = surface, surfaceGridEditTypeId = 1, pagingCount = 10 });
            // The canvas name is the page path opened below as /pages/patients~t, and its metadata
            // ties it to this surface.
            int canvas = xData.SaveTyped("recId", typeof(oCanvas), new oCanvas { name = "patients~" + t, display = "Patients " + t, isActive = true, isPanelShown = true });
            xData.SaveTyped("recId", typeof(oCanvasMetaData), new oCanvasMetaData { canvasId = canvas, moduleId = 2, entityId = surface, isActive = true, sequence = 1 });

            p.b = SurfaceTests.Staff((int)pNums.UserType.systemuser);
            p.b.Get("/pages/patients~" + t);
            // RowLink finds the btnDebtors control in the row that shows the tagged surname;
            // posting it opens the account enquiry.
            p.b.PostBack(CanvasTests.RowLink(p.b, "Nkosi" + t, "btnDebtors"));
            Assert.EndsWith("/pages/enquiry", p.b.Url);
            return p;
        }

        /// <summary>a ledger line of today, as a finalised bill or a transaction holds it</summary>
        private static int Line(Patient p, string type, string code, decimal amount, int sequence, string modifier = "", bool visible = true)
        {
            // TI lines get invoice 1000 + sequence and the whole amount liable to the scheme;
            // other types keep invoice 0 and no scheme share. Any modifier also sets modifier3 to
            // "Assist"+t, the text the assisted-billing row is found by. practiceNo is read back
            // from the doctor's row.
            return xData.SaveTyped("recId", typeof(oAccount), new oAccount { surfaceItemId = p.item, procedureType = type, procedureCode = code, procedureDescription = type + " line " + code,
                amount = amount, unitFee = amount, qty = 1, liableMed = type == "TI" ? amount : 0, dateOfService = DateTime.Today, dateOfCapture = DateTime.Now, sequence = sequence,
                invoiceNo = type == "TI" ? 1000 + sequence : 0, modifier1 = modifier, modifier3 = modifier == "" ? "" : "Assist" + p.t, placeOfService = 11, planCode = p.plan,
                doctorNo = p.doctor, practiceNo = Convert.ToInt32(Q("SELECT practiceId FROM pal_Doctor WHERE recId=@0", p.doctor)), isVisible = visible, userId = 1 });
        }

        private static decimal Dec(string sql, params object[] args) { return Convert.ToDecimal(Q(sql, args)); }

        /// <summary>
        /// The balance as xData computes it for the item; every test here passes false.
        /// </summary>
        private static decimal Balance(Patient p) { return xData.GetAccountBalance(p.item, false); }

        /// <summary>
        /// DateofBirth and PatientNumber are not among Open's fields, so naming them as blank
        /// creates them empty, and the account still opens with the surname shown.
        /// </summary>
        [Fact]
        public void AnAccountIsOpenedForAPatientWhoseNamesBirthDateAndNumberAreBlank()
        {
            Patient p = Open(null, "PatientInformation_PatientDetails_FirstNames", "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames",
                "PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_PatientNumber");
            Assert.Contains("Nkosi" + p.t, p.b.Html);
        }

        [Fact]
        public void LedgerNumbersSequencesAndBalance()
        {
            // An item number drawn from 800000000 to 899999999 with no surface behind it, so its
            // ledger most likely starts empty and only the rows saved here count.
            Patient p = new Patient { t = "n", item = 800000000 + new Random().Next(100000000) };
            DateTime day = new DateTime(2024, 3, 5);
            // The invoice is kept for the same date, place of service and ICD code once a TI line
            // holds it; another place, or the next day, gets a new, larger number.
            int invoice = xData.GetInvoiceNo(day, p.item, 11, "Z1", false);
            xData.SaveTyped("recId", typeof(oAccount), new oAccount { surfaceItemId = p.item, procedureType = "TI", amount = 100, dateOfService = day, placeOfService = 11, icd1 = "Z1", invoiceNo = invoice, sequence = 4, isVisible = true });
            Assert.Equal(invoice, xData.GetInvoiceNo(day, p.item, 11, "Z1", false));
            int other = xData.GetInvoiceNo(day, p.item, 21, "Z1", false);
            Assert.True(other > invoice);
            Assert.True(xData.GetInvoiceNo(day.AddDays(1), p.item, 11, "Z1", false) > other);
            // The next sequence on a date is one past the highest there (4 gives 5); a date with
            // no lines starts at 1.
            Assert.Equal(5, xData.GetNextSequence(day, p.item, false));
            Assert.Equal(1, xData.GetNextSequence(day.AddDays(1), p.item, false));
            // Each call hands out the next receipt number, one past the last.
            int receipt = xData.GetNextRecNo(false);
            Assert.Equal(receipt + 1, xData.GetNextRecNo(false));

            // Tuples are type, amount, visible: a visible payment and assistant payment, and a
            // hidden invoice with a hidden credit note that cancel each other.
            foreach (var l in new[] { Tuple.Create("PM", -30m, true), Tuple.Create("PA", -50m, true), Tuple.Create("TI", 20m, false), Tuple.Create("CN", -20m, false) })
                xData.SaveTyped("recId", typeof(oAccount), new oAccount { surfaceItemId = p.item, procedureType = l.Item1, amount = l.Item2, dateOfService = day, isVisible = l.Item3 });
            // 100 - 30 = 70: the PA line, an assistant payment, is left out of the patient's
            // balance, and the hidden 20 and -20 make no difference whether or not hidden lines
            // are counted.
            Assert.Equal(70m, xData.GetAccountBalance(p.item, false));
        }

        [Fact]
        public void BillIsLookedUpPricedWithModifiersPostedAndFinalised()
        {
            Patient p = Open();
            Browser b = p.b;
            string t = p.t;
            Assert.Contains("Nkosi" + t, b.Html);
            // as the browser posts them: the account and its billing window refresh their own panels, never the canvas around the windows
            b.Async("upAccounts", "btnNewBilling");
            Assert.Contains("$('#modBilling').modal", b.Delta);
            // C at place of service 11 takes its out-of-hospital rate, 80.
            b.Async("upBilling", "txtBillingCode", F("txtBillingCode", "C" + t));
            Assert.Equal("80.00", b.Value("txtBillingUnitPrice"));
            // The posted line refreshes upBilling only, not the canvas around it, and the delta
            // holds no error.
            b.Async("upBilling", "btnPost");
            Assert.Contains(b.Panels, id => id.EndsWith("_upBilling"));
            Assert.DoesNotContain(b.Panels, id => id.EndsWith("_upCanvas"));
            Assert.DoesNotContain("|error|", b.Delta);

            // A bills 100 at place 11 and 150 once place 21 is chosen; quantity 2 gives 300, and a
            // patient share of 50 leaves 250 for the scheme.
            b.PostBack("txtBillingCode", "", F("txtBillingCode", "A" + t));
            Assert.Equal("100.00", b.Value("txtBillingUnitPrice"));
            b.PostBack("ddPlaceOfservice", "", F("ddPlaceOfservice", "21"));
            Assert.Equal("150.00", b.Value("txtBillingUnitPrice"));
            b.PostBack("txtBillingQty", "", F("txtBillingQty", "2"));
            Assert.Equal("300.00", b.Value("txtBillingTotal"));
            b.PostBack("txtBillingLiablePat", "", F("txtBillingLiablePat", "50"));
            Assert.Equal("250.00", b.Value("txtBillingLiableScheme"));
            b.PostBack("ddBillingICD10", "", F("ddBillingICD10", "X" + t));
            // X goes in as the line's first ICD code and Y from the list as the second, with the
            // external cause X needs; the row check below reads them back as icd1, icd2 and
            // externalCause.
            b.Click("btnPost", F("txtExternalCause", "Fell off a ladder", "lstBillingICd10", "Y" + t));

            // Choosing a description fills in the code and B's out-of-hospital price, 200.
            b.PostBack("ddBillingDescription", "", F("ddBillingDescription", "B" + t));
            Assert.Equal("B" + t, b.Value("txtBillingCode"));
            Assert.Equal("200.00", b.Value("txtBillingUnitPrice"));
            b.Click("btnMods");
            b.PostBack("ddBillingModifier", "", F("ddBillingModifier", "0011"));
            // 0011 is added with 60 minutes; 0008 takes the chosen assistant, whose value is
            // recId_registration and fills the registration box; 0018 keeps height and weight as
            // "0018;170;120".
            b.Click("btnAddModifier", F("txtModMinutes", "60"));
            b.PostBack("ddBillingModifier", "", F("ddBillingModifier", "0008"));
            b.PostBack("ddModAssistant", "", F("ddModAssistant", p.assistant + "_AS" + t));
            Assert.Equal("AS" + t, b.Value("txtModAssistantRegistration"));
            b.Click("btnAddModifier");
            b.PostBack("ddBillingModifier", "", F("ddBillingModifier", "0018"));
            b.Click("btnAddModifier", F("txtModHeight", "170", "txtModWeight", "120"));
            Assert.Contains("0018;170;120", b.Html);
            b.Click("btnPostModifier");

            // The C line posted through the panels is removed before finalising, so it is not on
            // the invoice.
            b.PostBack(CanvasTests.RowLink(b, ">C" + t + "<", "lnkRemoveBilling"));
            Assert.DoesNotContain(">C" + t + "<", b.Html);
            b.Click("btnFinaliseBill");
            Assert.Contains("Billing was successfully finalised.", b.Html);

            // one invoice, sequences 1.. in order; modifiers: 0011 by minutes, 0018 50% of the line, 0008 20% of the line and its modifiers
            Assert.Equal("A:300.00:1,B:200.00:2,B0011:407.95:3,B0018:100.00:4,B0008:141.59:5",
                Q("SELECT GROUP_CONCAT(CONCAT(LEFT(procedureCode,1),modifier1,':',amount,':',sequence) ORDER BY sequence) FROM pal_Account WHERE surfaceItemId=@0 AND invoiceNo=(SELECT MIN(invoiceNo) FROM pal_Account WHERE surfaceItemId=@0) GROUP BY invoiceNo", p.item));
            Assert.Equal(1L, Convert.ToInt64(Q("SELECT COUNT(DISTINCT invoiceNo) FROM pal_Account WHERE surfaceItemId=@0 AND invoiceNo>0", p.item)));
            Assert.Equal("50.00/250.00/2.00/21/X" + t + "/Y" + t + "/Fell off a ladder", Q("SELECT CONCAT(liablePat,'/',liableMed,'/',qty,'/',placeOfService,'/',icd1,'/',icd2,'/',externalCause) FROM pal_Account WHERE surfaceItemId=@0 AND procedureCode=@1", p.item, "A" + t));
            Assert.Equal("AS" + t + "/Assist" + t, Q("SELECT CONCAT(modifier2,'/',modifier3) FROM pal_Account WHERE surfaceItemId=@0 AND modifier1='0008'", p.item));
            // 1149.54 is the five lines summed: 300 + 200 + 407.95 + 100 + 141.59, where 0018's
            // 100 is 50% of B's 200 and 0008's 141.59 is 20% of 707.95, B with its 0011 and 0018
            // lines.
            Assert.Equal(1149.54m, Balance(p));
            // The balance box shows the same figure with a thousands separator.
            Assert.Contains("value=\"1,149.54\"", b.Html);

            // a second bill with 0005: the dearer surgical line at 100%, the next at 75%, on its own invoice (rooms, not hospital)
            b.PostBack("ddPlaceOfservice", "", F("ddPlaceOfservice", "11"));
            // 0005 is added before the lines, so each line takes it in modifier4: A at its 100
            // out-of-hospital rate in full, C's 80 at 75%, giving 60.
            b.Click("btnAddModifier", F("ddBillingModifier", "0005"));
            b.PostBack("txtBillingCode", "", F("txtBillingCode", "A" + t));
            b.Click("btnPost");
            b.PostBack("txtBillingCode", "", F("txtBillingCode", "C" + t));
            b.Click("btnPost");
            b.Click("btnFinaliseBill");
            Assert.Equal("A:100.00:0005,C:60.00:0005", Q("SELECT GROUP_CONCAT(CONCAT(LEFT(procedureCode,1),':',amount,':',modifier4) ORDER BY sequence) FROM pal_Account WHERE surfaceItemId=@0 AND placeOfService=11", p.item));
            // Place 11 gives this bill its own invoice, two distinct invoice numbers on the
            // account in all.
            Assert.Equal(2L, Convert.ToInt64(Q("SELECT COUNT(DISTINCT invoiceNo) FROM pal_Account WHERE surfaceItemId=@0", p.item)));

            // an edit keeps the multiple-procedure modifier
            b.PostBack(CanvasTests.RowLink(b, ">60.00<", "lnkEditFinal"));
            // Saving the C line's edit without changes must leave its 0005 in modifier4.
            b.Click("btnSaveEdit");
            Assert.Equal("0005", Q("SELECT modifier4 FROM pal_Account WHERE surfaceItemId=@0 AND placeOfService=11 AND procedureCode=@1", p.item, "C" + t));
        }

        [Fact]
        public void PendingAndFinalisedLinesAreEditedAndMovedWithinTheirDate()
        {
            Patient p = Open();
            Browser b = p.b;
            string t = p.t;
            // Two finalised lines written directly with sequences 1 and 2; the reload makes the
            // page show them.
            int a = Line(p, "TI", "A" + t, 100, 1), c = Line(p, "TI", "C" + t, 80, 2);
            b.Get("/pages/enquiry");

            b.Click("btnNewBilling");
            b.PostBack("txtBillingCode", "", F("txtBillingCode", "B" + t));
            b.Click("btnPost");
            b.PostBack(CanvasTests.RowLink(b, ">B" + t + "<", "lnkEdit"));
            Assert.Equal("B" + t, b.Value("txtEditLineCode"));
            // Quantity 3 at B's out-of-hospital 120 gives 360, which the row and then the
            // finalised amount show.
            b.Click("btnSaveEdit", F("txtEditLineQty", "3"));
            Assert.Contains("The edit has been applied successfully.", b.Html);
            Assert.Matches(">B" + t + "<.*?>3.00<.*?>120.00<.*?360.00", Regex.Replace(b.Html, "\\s+", " "));
            b.Click("btnFinaliseBill");
            int bl = Convert.ToInt32(Q("SELECT recId FROM pal_Account WHERE surfaceItemId=@0 AND procedureCode=@1", p.item, "B" + t));
            Assert.Equal(360m, Dec("SELECT amount FROM pal_Account WHERE recId=@0", bl));

            b.PostBack(CanvasTests.RowLink(b, "TI line C" + t, "lnkEditFinal"));
            // With quantity 1, a new unit price of 95 becomes both unitFee and amount.
            b.Click("btnSaveEdit", F("txtEditLineUnitPrice", "95.00"));
            Assert.Equal("95.00/95.00", Q("SELECT CONCAT(unitFee,'/',amount) FROM pal_Account WHERE recId=@0", c));

            // Letters of the item's lines in sequence order: A (1), C (2), then B, finalised after
            // them.
            Func<string> order = () => Convert.ToString(Q("SELECT GROUP_CONCAT(LEFT(procedureCode,1) ORDER BY sequence SEPARATOR '') FROM pal_Account WHERE surfaceItemId=@0", p.item));
            Assert.Equal("ACB", order());
            // Moving C up swaps it with A, giving CAB; moving A down then swaps it with B, giving
            // CBA.
            b.PostBack(CanvasTests.RowLink(b, "C-procedure " + t, "lnkMoveUp"));
            Assert.Equal("CAB", order());
            b.PostBack(CanvasTests.RowLink(b, "TI line A" + t, "lnkMoveDown"));
            Assert.Equal("CBA", order());
            // After the moves A is last, and its running balance must equal the account balance,
            // so the running balances follow the new order.
            Assert.Equal(Balance(p), Dec("SELECT runningBal FROM pal_Account WHERE recId=@0", a));
        }

        [Fact]
        public void PaymentsJournalsAllocationsCreditNoteReversalsAndAssistantPayments()
        {
            Patient p = Open();
            Browser b = p.b;
            string t = p.t;
            // ast is the B line with modifier 0008, the one assistant payments are taken against.
            int a = Line(p, "TI", "A" + t, 300, 1), ast = Line(p, "TI", "B" + t, 100, 2, "0008"), c = Line(p, "TI", "C" + t, 80, 3);
            b.Get("/pages/enquiry");

            b.PostBack("lnkNewPayment");
            // 120 by EFT allocated to A: A shows 120 allocated and 300 - 120 = 180 on the patient,
            // and the PM row of -120 gets a receipt number and A's recId as reference.
            b.Click("btnTakePayment", F("ddPaymentMethod", "EFT", "txtPaymentAmount", "120.00", "lstBillings", a.ToString()));
            Assert.Contains("New Transaction was successfully posted.", b.Html);
            Assert.Equal("120.00/180.00", Q("SELECT CONCAT(allocated,'/',liablePat) FROM pal_Account WHERE recId=@0", a));
            Assert.Equal(a.ToString(), Q("SELECT allocatedReference FROM pal_Account WHERE surfaceItemId=@0 AND procedureType='PM' AND amount=-120 AND receiptNo>0", p.item));
            // Posting the payment also writes one note for the item.
            Assert.Equal(1L, Convert.ToInt64(Q("SELECT COUNT(*) FROM pal_Note WHERE moduleId=11 AND typeId=6 AND entityId=@0", p.item)));

            b.PostBack("lnkNewPayment");
            b.PostBack("ddTransactionType", "", F("ddTransactionType", "2"));
            // Type 2 posts journals: 30 by CRED against A raises its allocation to 150, and 40 by
            // DEB with no allocation becomes a DJ line of 40 with an invoice number.
            b.Click("btnTakePayment", F("ddPaymentMethod", "CRED", "txtPaymentAmount", "30", "lstBillings", a.ToString()));
            b.PostBack("lnkNewPayment");
            b.PostBack("ddTransactionType", "", F("ddTransactionType", "2"));
            b.Click("btnTakePayment", F("ddPaymentMethod", "DEB", "txtPaymentAmount", "40"));
            Assert.Equal(150m, Dec("SELECT allocated FROM pal_Account WHERE recId=@0", a));
            int dj = Convert.ToInt32(Q("SELECT recId FROM pal_Account WHERE surfaceItemId=@0 AND procedureType='DJ' AND amount=40 AND invoiceNo>0", p.item));

            // an unallocated payment, allocated later to the debit journal: the 10 left over becomes a line of its own
            b.PostBack("lnkNewPayment");
            // 50 cash taken unallocated, then allocated to the 40 journal, leaves it as two rows,
            // -40 allocated and -10 left over.
            b.Click("btnTakePayment", F("ddPaymentMethod", "CASH", "txtPaymentAmount", "50"));
            b.PostBack(CanvasTests.RowLink(b, "Payment - Cash", "lnkAllocate"));
            b.Click("btnTakePayment", F("lstBillings", dj.ToString()));
            Assert.Equal(40m, Dec("SELECT allocated FROM pal_Account WHERE recId=@0", dj));
            Assert.Equal("-40.00,-10.00", Q("SELECT GROUP_CONCAT(amount ORDER BY recId) FROM pal_Account WHERE surfaceItemId=@0 AND procedureCode='CASH'", p.item));

            b.PostBack(CanvasTests.RowLink(b, "TI line C" + t, "lnkCreditNote"));
            Assert.Contains("The Credit Note was successfully applied.", b.Html);
            // The credit note hides C and adds a CN row of -80 that references C.
            Assert.Equal("0/-80.00", Q("SELECT CONCAT(o.isVisible,'/',n.amount) FROM pal_Account o JOIN pal_Account n ON n.allocatedReference=o.recId AND n.procedureType='CN' WHERE o.recId=@0", c));

            b.PostBack(CanvasTests.RowLink(b, "Credit - Credit journal", "lnkReversal"));
            Assert.Contains("The Reversal was successfully applied.", b.Html);
            // Reversing the 30 credit journal takes A's allocation back from 150 to 120.
            Assert.Equal(120m, Dec("SELECT allocated FROM pal_Account WHERE recId=@0", a));

            b.PostBack("lnkAssistedBillings");
            b.PostBack(CanvasTests.RowLink(b, "Assist" + t, "lnkPayAssisted"));
            // 100 paid to the assistant on the B line is tracked in allocatedAssist, and reversing
            // it takes that back to 0.
            b.Click("btnTakePaymentAssist", F("ddPaymentAssistMethod", "EFT", "txtPaymentAssistAmount", "100.00", "lstBillingsAssist", ast.ToString(), "ddPaymentAssistDoctor", p.doctor.ToString()));
            Assert.Contains("New Assistant Payment was successfully posted.", b.Html);
            Assert.Equal(100m, Dec("SELECT allocatedAssist FROM pal_Account WHERE recId=@0", ast));
            b.PostBack(CanvasTests.RowLink(b, "Assistant Payment - EFT", "lnkASTReversal"));
            Assert.Contains("The Assisted Reversal was successfully applied.", b.Html);
            Assert.Equal(0m, Dec("SELECT allocatedAssist FROM pal_Account WHERE recId=@0", ast));

            // 300 + 100 + 80 - 80 credited - 120 paid - 30 + 30 reversed + 40 debited - 50 paid; the assistant's lines are not the patient's
            Assert.Equal(270m, Balance(p));

            // a line paid in part and then credited keeps its credit note when the payment is reversed
            int d = Line(p, "TI", "C" + t, 60, 4);
            // d is a fresh C line of 60; 20 is paid against it, then it is credited and the 20
            // payment reversed.
            b.Get("/pages/enquiry");
            b.PostBack("lnkNewPayment");
            b.Click("btnTakePayment", F("ddPaymentMethod", "CASH", "txtPaymentAmount", "20", "lstBillings", d.ToString()));
            b.PostBack(CanvasTests.RowLink(b, ">60.00<", "lnkCreditNote"));
            string note = Convert.ToString(Q("SELECT recId FROM pal_Account WHERE procedureType='CN' AND allocatedReference=@0", d.ToString()));
            b.PostBack(CanvasTests.RowLink(b, ">-20.00<", "lnkReversal"));
            Assert.Contains("The Reversal was successfully applied.", b.Html);
            // The reversal leaves d's reference on its credit note.
            Assert.Equal(note, Q("SELECT allocatedReference FROM pal_Account WHERE recId=@0", d));
        }

        [Fact]
        public void StatementIsDownloadedAsPdfAndEmailedWithACopyOnANote()
        {
            Patient p = Open();
            Browser b = p.b;
            Line(p, "TI", "A" + p.t, 300, 1);
            int payment = Line(p, "PM", "EFT", -100, 2);
            Line(p, "PA", "EFT", -50, 3);
            b.Get("/pages/enquiry");

            // The statement comes back as the PDF itself, and a copy is saved as an attachment on
            // a new note for the item, under upload/note/<note id>.
            b.Click("btnCreateStatement");
            Assert.StartsWith("application/pdf", b.ContentType, StringComparison.OrdinalIgnoreCase);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(b.Body, 0, 4));
            object note = Q("SELECT recId FROM pal_Note WHERE moduleId=10 AND typeId=2 AND entityId=@0", p.item);
            string file = Convert.ToString(Q("SELECT fileName FROM pal_Attachment WHERE moduleId=5 AND typeId=3 AND entityId=@0", note));
            Assert.True(System.IO.File.Exists(MediaAndUsersTests.WebPath("upload", "note", note.ToString(), file)));

            b.Get("/pages/enquiry");
            // Emailing to the account holder sends the message with the statement attached to the
            // payer's address, and a second note with an attachment is added.
            b.Click("btnEmailStatement", F("chkEmailPatient", "on", "txtEmailBodyMessage", "Please settle " + p.t));
            Assert.Contains("Email to Account Holder: Successful.", b.Html);
            string mail = Mail.To("payer" + p.t + "@palette.example");
            Assert.Contains("Subject: Medical Statement", mail);
            Assert.Contains("Please settle " + p.t, mail);
            Assert.Contains("Statement_" + p.item + "_", mail);
            Assert.Equal("payer" + p.t + "@palette.example", Regex.Match(mail, "^To: (.*?)\\r?$", RegexOptions.Multiline).Groups[1].Value);
            Assert.Equal(2L, Convert.ToInt64(Q("SELECT COUNT(*) FROM pal_Note n JOIN pal_Attachment a ON a.entityId=n.recId AND a.moduleId=5 WHERE n.moduleId=10 AND n.entityId=@0", p.item)));

            // every line before the days brought forward: one row of their balance, the assistant's payment not among them
            Q("UPDATE pal_Account SET dateOfService=@0 WHERE surfaceItemId=@1", DateTime.Today.AddDays(-40), p.item);
            b.Get("/pages/enquiry");
            b.Click("btnCreateStatement", F("txtBBF", "30"));
            Assert.Contains("Balance brought forward 200.00", PdfText(b.Body));
            // a line after them: the balance brought forward comes first, then the line
            Q("UPDATE pal_Account SET dateOfService=@0 WHERE recId=@1", DateTime.Today, payment);
            // With the payment moved to today, only A's 300 is brought forward, and the PM line is
            // printed after it.
            b.Get("/pages/enquiry");
            b.Click("btnCreateStatement", F("txtBBF", "30"));
            string text = PdfText(b.Body);
            Assert.Contains("Balance brought forward 300.00", text);
            Assert.True(text.IndexOf("Balance brought forward") < text.IndexOf("PM line EFT"));
        }

        /// <summary>the text of a PDF, its words in reading order</summary>
        private static string PdfText(byte[] pdf)
        {
            // Joins the words of all pages with single spaces, so a phrase like "Balance brought
            // forward 200.00" matches however the PDF places its words.
            using (UglyToad.PdfPig.PdfDocument doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
                return string.Join(" ", doc.GetPages().SelectMany(page => page.GetWords()).Select(w => w.Text));
        }

        [Fact]
        public void HistoryAndAssistedBillingsShowRunningBalancesThatAgreeWithTheAccountBalance()
        {
            Patient p = Open();
            // Lines: A 300, payment -100, B 60 with an assistant modifier, assistant payment -60,
            // then a hidden invoice of 50 and its hidden credit note.
            Browser b = p.b;
            Line(p, "TI", "A" + p.t, 300, 1);
            Line(p, "PM", "EFT", -100, 2);
            Line(p, "TI", "B" + p.t, 60, 3, "0008");
            Line(p, "PA", "EFT", -60, 4);
            Line(p, "TI", "C" + p.t, 50, 5, "", false);
            Line(p, "CN", "C" + p.t, -50, 6, "", false);
            b.Get("/pages/enquiry");

            List<string> running = Regex.Matches(b.Html, "lblRunBal[_0-9]*\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // Only three rows get a running balance: 300, 300 - 100 = 200, 200 + 60 = 260; the PA
            // and the hidden lines are not among them.
            Assert.Equal(new[] { "300.00", "200.00", "260.00" }, running);
            Assert.Equal(260m, Balance(p));
            Assert.Equal("260.00", b.Value("txtAccBalance"));

            // The assisted view lists the assistant's B line and the PA payment without running
            // balances; lnkAccountHistory brings A back.
            b.PostBack("lnkAssistedBillings");
            Assert.DoesNotContain("lblRunBal", b.Html);
            Assert.Contains("TI line B" + p.t, b.Html);
            Assert.Contains("PA line EFT", b.Html);
            Assert.DoesNotContain("TI line A" + p.t, b.Html);
            b.PostBack("lnkAccountHistory");
            Assert.Contains("TI line A" + p.t, b.Html);

            // the same account embedded in the patient's view on the surface
            b.Get("/pages/patients~" + p.t);
            // lnkView on the surface row embeds the same account, with the same 260 balance.
            b.PostBack(CanvasTests.RowLink(b, "Nkosi" + p.t, "lnkView"));
            Assert.Contains("TI line A" + p.t, b.Html);
            Assert.Equal("260.00", b.Value("txtAccBalance"));
        }
    }
}
