/*
 * Runs the debtors reference-data pages through one shared script. It adds a record, has a second
 * save of the same fields refused and edits the first from its list row. It then checks the stored
 * columns, deletes the record and confirms no row is left with the code. AddRefuseEdit leaves the
 * browser on the edited record so Delete can cancel back to the list. Records that a page's
 * dropdowns need are seeded first through xData, and every code carries a fresh tag.
 */
using System;
using System.Collections.Generic;
using framework_business;
using Xunit;

namespace palette.tests
{
    /// <summary>the seven debtors reference-data pages: add, refuse a second record with the same code, edit, delete</summary>
    public class DebtorsTests
    {
        /// <summary>
        /// Eight hex digits of a new GUID keep each run's codes unique.
        /// </summary>
        private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Takes alternating names and values: Form("a","1","b","2") gives a=1 and b=2. A repeated
        /// name overwrites the earlier value, and an odd count throws at the last name.
        /// </summary>
        private static Dictionary<string, string> Form(params string[] pairs)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return form;
        }

        /// <summary>adds a record, is refused a second with the same code, then edits the first (found by its row text)</summary>
        private static Browser AddRefuseEdit(string page, string title, Dictionary<string, string> fields, string rowText, Dictionary<string, string> changes, Action<Browser> afterAdd = null)
        {
            Browser b = AdminSignInTests.SetupAdmin();
            b.Get(page);
            b.Click("btnNew");
            b.Click("btnSave", fields);
            Assert.Contains("your " + title + " was created successfully.", b.Html);
            // Runs while the new record is still open, before Cancel, so a caller can work on that
            // record's form, as the tariff test does when it adds a rate.
            afterAdd?.Invoke(b);

            b.Click("btnCancel");
            b.Click("btnNew");
            // Saving the very same fields again must be refused with the page's duplicate message.
            b.Click("btnSave", fields);
            Assert.Contains("already exists on the system", b.Html);

            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, rowText, "lnkEdit"));
            // Only the changed fields are sent. The checks after each call show that the other
            // fields keep the values the edit form loaded.
            b.Click("btnSave", changes);
            Assert.Contains("your changes were updated successfully.", b.Html);
            return b;
        }

        /// <summary>deletes the record of the row and checks that the table holds no row with the code</summary>
        private static void Delete(Browser b, string title, string rowText, string table, string codeColumn, string code)
        {
            // Starts with Cancel because AddRefuseEdit leaves the browser on the edit form.
            b.Click("btnCancel");
            b.PostBack(CanvasTests.RowLink(b, rowText, "lnkRemove"));
            Assert.Contains("the selected " + title + " was deleted successfully.", b.Html);
            // Only the code is a parameter; the table and column are placed into the SQL text.
            // COUNT(*) is a long, hence 0L.
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM " + table + " WHERE " + codeColumn + "=@0", code));
        }

        [Fact]
        public void DoctorsAddEditDeleteAndRefuseADuplicateBhfNumber()
        {
            string t = Tag();
            // The practice is created first because ddPractice takes an existing practice's key.
            int practice = xData.SaveTyped("recId", typeof(oPractice), new oPractice { vatNum = "V" + t, vatRate = 15 });
            Browser b = AddRefuseEdit("/Debtors_Doctors.aspx", "doctor",
                Form("txtTitle", "Dr", "txtInitials", "AB", "txtSurname", "Surgeon " + t, "txtBHFRegNo", "B" + t, "ddPractice", practice.ToString(), "chkMember", "on", "chkAssistant", "on", "ddAssistantType", "1"),
                "B" + t, Form("ddAssistantType", "2"));
            // CONCAT turns the ticked boxes into 1s and shows the edit moved the assistant type
            // from 1 to 2, e.g. "Surgeon <tag>|<practice key>|1|1|2".
            Assert.Equal("Surgeon " + t + "|" + practice + "|1|1|2", Db.Scalar("SELECT CONCAT(surname,'|',practiceId,'|',isMember,'|',isAssistant,'|',assistantType) FROM pal_Doctor WHERE BHFRegNo=@0", "B" + t));
            Delete(b, "doctor", "B" + t, "pal_Doctor", "BHFRegNo", "B" + t);
        }

        [Fact]
        public void MedicalAdministratorsAddEditDeleteAndRefuseADuplicateDestinationCode()
        {
            string t = Tag();
            Browser b = AddRefuseEdit("/Debtors_MedAdmins.aspx", "medical administrator",
                Form("txtMedSchemeName", "Admin " + t, "txtDestinationCode", "D" + t, "chkMSVAllowed", "on"),
                "D" + t, Form("txtMedSchemeName", "Renamed " + t));
            Assert.Equal("Renamed " + t + "|1", Db.Scalar("SELECT CONCAT(medSchemeName,'|',msMSVAllowed) FROM pal_MedicalAdministrator WHERE msDestinationCode=@0", "D" + t));
            Delete(b, "medical administrator", "D" + t, "pal_MedicalAdministrator", "msDestinationCode", "D" + t);
        }

        [Fact]
        public void TariffPlansAddARateEditTheCodeTheRatesFollowAndDeleteTogether()
        {
            string t = Tag();
            Browser b = AddRefuseEdit("/Debtors_Tariffs.aspx", "tariff plan",
                Form("txtCode", "P" + t, "txtName", "Plan " + t, "ddLiableIndicator", "1", "chkClaimActivated", "on"),
                "Plan " + t, Form("txtCode", "Q" + t),
                added =>
                {
                    // Adds a rate to plan P<tag> right after the plan is created.
                    added.Click("btnSaveRate", Form("txtRateProcedureCode", "0190", "txtRate", "10", "txtIHRate", "250.50", "txtOHRate", "300"));
                    Assert.Contains("the rate of 0190 was saved successfully.", added.Html);
                });
            // The edit changed the code from P<tag> to Q<tag>, so the plan is found under the new
            // code.
            Assert.Equal("Plan " + t + "|1|1", Db.Scalar("SELECT CONCAT(name,'|',liableIndicator,'|',claimActivated) FROM pal_TariffPlan WHERE code=@0", "Q" + t));
            // The rate now carries planCode Q<tag>, so changing the plan code moved its rates too.
            // Decimals come back with two places, so "10" reads "10.00".
            Assert.Equal("0190|10.00|250.50|300.00", Db.Scalar("SELECT CONCAT(procedureCode,'|',rate,'|',iHRate,'|',oHRate) FROM pal_TariffRate WHERE planCode=@0", "Q" + t));
            // This checks pal_TariffRate, so deleting the plan must remove its rates as well.
            Delete(b, "tariff plan", "Plan " + t, "pal_TariffRate", "planCode", "Q" + t);
        }

        [Fact]
        public void Icd10CodesAddEditDeleteAndRefuseADuplicateCode()
        {
            string t = Tag();
            Browser b = AddRefuseEdit("/Debtors_ICD10.aspx", "ICD-10 code",
                Form("txtIcdCode", "X" + t, "txtIcdDescription", "Fall " + t, "chkExternal", "on", "chkActive", "on"),
                "X" + t, Form("txtIcdDescription", "Fall from a ladder " + t));
            Assert.Equal("Fall from a ladder " + t + "|1|1", Db.Scalar("SELECT CONCAT(icdDescription,'|',isExternal,'|',isActive) FROM pal_ICD10 WHERE icdCode=@0", "X" + t));
            Delete(b, "ICD-10 code", "X" + t, "pal_ICD10", "icdCode", "X" + t);
        }

        [Fact]
        public void PracticesAddEditDeleteAndRefuseADuplicateVatNumber()
        {
            string t = Tag();
            Browser b = AddRefuseEdit("/Debtors_Practices.aspx", "practice",
                Form("txtVatNum", "4" + t, "txtVatRate", "15"),
                "4" + t, Form("txtVatRate", "15.5"));
            // vatRate comes back as a decimal, so 15.5m compares equal to the stored value.
            Assert.Equal(15.5m, Db.Scalar("SELECT vatRate FROM pal_Practice WHERE vatNum=@0", "4" + t));
            Delete(b, "practice", "4" + t, "pal_Practice", "vatNum", "4" + t);
        }

        [Fact]
        public void ProceduresAddEditDeleteAndRefuseADuplicateCode()
        {
            string t = Tag();
            Browser b = AddRefuseEdit("/Debtors_Procedures.aspx", "procedure",
                Form("txtCode", "C" + t, "txtDescription", "Assistant " + t, "ddCodeType", "2", "txtModifier", "75", "txtNappi", "712", "txtNappiSuffix", "001", "chkNonSurgical", "on", "txtIcd1", "Z00.0"),
                "C" + t, Form("txtDescription", "Surgical assistant " + t));
            // The modifier is stored with two decimals, so "75" reads "75.00".
            Assert.Equal("Surgical assistant " + t + "|2|75.00|712|001|1|Z00.0", Db.Scalar("SELECT CONCAT(description,'|',codeType,'|',modifier,'|',nappi,'|',nappiSuffix,'|',nonSurgical,'|',icd1) FROM pal_Procedure WHERE code=@0", "C" + t));
            Delete(b, "procedure", "C" + t, "pal_Procedure", "code", "C" + t);
        }

        [Fact]
        public void MedicalSchemesAddEditDeleteAndRefuseADuplicateCode()
        {
            string t = Tag();
            // The plan and administrator are seeded because the scheme's dropdowns take their
            // codes, not keys, as values.
            xData.SaveTyped("recId", typeof(oTariffPlan), new oTariffPlan { code = "P" + t, name = "Plan " + t });
            xData.SaveTyped("recId", typeof(oMedicalAdministrator), new oMedicalAdministrator { msDestinationCode = "D" + t, medSchemeName = "Admin " + t, msMSVAllowed = true });
            Browser b = AddRefuseEdit("/Debtors_Schemes.aspx", "medical scheme",
                Form("txtCode", "S" + t, "txtName", "Scheme " + t, "ddDestinationCode", "D" + t, "ddPlanCode", "P" + t, "txtEmail", "claims@scheme.example"),
                "S" + t, Form("txtEmail", "statements@scheme.example"));
            Assert.Equal("Scheme " + t + "|D" + t + "|P" + t + "|statements@scheme.example", Db.Scalar("SELECT CONCAT(name,'|',msDestinationCode,'|',planCode,'|',email) FROM pal_MedicalScheme WHERE code=@0", "S" + t));
            Delete(b, "medical scheme", "S" + t, "pal_MedicalScheme", "code", "S" + t);
        }
    }
}
