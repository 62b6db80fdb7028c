/*
 * Runs medical-aid claims and the membership check end to end, with the switch's behaviour set
 * through its settings file and patients made by BillingTests.Open. For each case a test calls
 * Member to point the patient's scheme at a destination code and set the member number, then Bill
 * to add and submit a two-line invoice, then Answer to read the logged response. The cases run in
 * order: paid and reversed, queued then forced, rejected then resubmitted, and offline. The second
 * test builds a registration surface and canvas from nothing and drives the check window through
 * partial postbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using framework_business;
using Xunit;

namespace palette.tests
{
    /// <summary>membership checks and medical-aid claims through the MediSwitch client and the switch's stand-in</summary>
    public class ClaimTests
    {
        /// <summary>
        /// WebPath("x") names a file in the web folder; GetDirectoryName drops "x" and ".." climbs
        /// to its parent before descending into the switch's folder.
        /// </summary>
        private static string Switch { get { return Path.Combine(Path.GetDirectoryName(MediaAndUsersTests.WebPath("x")), "..", "stubs", "mediswitch", "switch.txt"); } }

        /// <summary>the patient's scheme and member number as its profile holds them, then the account opened again through the Debtors button</summary>
        private static void Member(BillingTests.Patient p, string destination, string member)
        {
            // The scheme code "MS" plus the patient tag is the medCode that Bill puts on each
            // line.
            Db.Scalar("UPDATE pal_MedicalScheme SET msDestinationCode=@0 WHERE code=@1", destination, "MS" + p.t);
            // The member number lives as surface field data, found by the field's full name for
            // this patient's surface item.
            Db.Scalar("UPDATE pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId=d.surfaceFieldID SET d.surfaceFieldValueChar=@0 WHERE d.surfaceItemId=@1 AND f.surfaceFieldName='PatientInformation_MedicalAidIfapplicable_MembershipNumber'", member, p.item);
            // Flags every existing account line of the patient as sent before the next bill is
            // added.
            Db.Scalar("UPDATE pal_Account SET claimSent=1 WHERE surfaceItemId=@0", p.item);
            p.b.Get("/pages/patients~" + p.t);
            // Reopens the patient list and clicks the Debtors button on the row that Open created.
            p.b.PostBack(CanvasTests.RowLink(p.b, "Nkosi" + p.t, "btnDebtors"));
        }

        /// <summary>a finalised, claimable bill of two lines on its own invoice; the claims window opened</summary>
        private static int Bill(BillingTests.Patient p)
        {
            // A fresh code per bill, e.g. "I4be01c", passed to GetInvoiceNo and stored on both
            // lines.
            string icd = "I" + Guid.NewGuid().ToString("N").Substring(0, 6);
            int invoice = xData.GetInvoiceNo(DateTime.Today, p.item, 11, icd, false);
            // Two lines on one invoice: sequence 1 for 100 and sequence 2 for 200, each wholly
            // liable to the scheme.
            for (int i = 1; i <= 2; i++)
                xData.SaveTyped("recId", typeof(oAccount), new oAccount { surfaceItemId = p.item, procedureType = "TI", procedureCode = "P" + i, amount = 100 * i, qty = 1, liableMed = 100 * i,
                    dateOfService = DateTime.Today, sequence = i, invoiceNo = invoice, isVisible = true, claimSend = true, medCode = "MS" + p.t, icd1 = icd, placeOfService = 11 });
            p.b.Get("/pages/enquiry");
            p.b.Click("btnNewClaim");
            // The new invoice number must appear as a cell's text in the claims window before it
            // is submitted.
            Assert.Contains(">" + invoice + "<", p.b.Html);
            // Name resolves chkId to the first input named like it, so this ticks the first listed
            // row only.
            p.b.Click("btnSubmitClaims", BillingTests.F("chkId", "on"));
            return invoice;
        }

        private static object Answer(int invoice)
        {
            // Newest log entry for the invoice, by recId.
            return Db.Scalar("SELECT claimResponse FROM pal_MSClaimLog WHERE invoiceNo=@0 ORDER BY recId DESC LIMIT 1", invoice);
        }

        [Fact]
        public void ClaimsAreAnsweredReversedQueuedAndRejectedClaimsResubmitted()
        {
            BillingTests.Patient p = BillingTests.Open("1234567");
            Browser b = p.b;
            Member(p, "DISC01", "1234567");
            int paid = Bill(p);
            Assert.Contains("Fully paid", b.Html);
            Assert.Contains(">200.00<", b.Html);
            // MIN over the invoice's lines is true only when every line was flagged as sent.
            Assert.True(Convert.ToBoolean(Db.Scalar("SELECT MIN(claimSent) FROM pal_Account WHERE invoiceNo=@0", paid)));
            // Reversal goes as a partial postback of the claim panel; Async throws if the page
            // posts the button in full, and the canvas panel must not be among the refreshed ones.
            b.Async("upClaim", "btnClaimReverse");
            Assert.DoesNotContain(b.Panels, id => id.EndsWith("_upCanvas"));
            Assert.Equal("Reversed", Answer(paid));
            // After reversal no line of the invoice is flagged as sent.
            Assert.False(Convert.ToBoolean(Db.Scalar("SELECT MAX(claimSent) FROM pal_Account WHERE invoiceNo=@0", paid)));

            Member(p, "BONI01", "7654321");
            int queued = Bill(p);
            Assert.Equal("Queued", Answer(queued));
            // This destination answers "Queued" until a response is forced.
            b.PostBack("btnClaimForceResponse");
            Assert.Equal("Fully paid", Answer(queued));

            Member(p, "DISC01", "9999999");
            int rejected = Bill(p);
            // A number that is not on the scheme is rejected, with the reason shown on the page.
            Assert.Contains("Member 9999999 is not a member of DISC01", b.Html);
            Member(p, "DISC01", "1234567");
            // With the member number corrected, the rejected invoice is flagged as sent again
            // before a fresh claims window resubmits it.
            Db.Scalar("UPDATE pal_Account SET claimSent=1 WHERE invoiceNo=@0", rejected);
            b.Get("/pages/enquiry");
            b.Click("btnNewClaim");
            b.PostBack("btnClaimResubmit");
            Assert.Equal("Fully paid", Answer(rejected));

            string setting = File.ReadAllText(Switch);
            try
            {
                // The finally block restores the settings even when an assertion fails, so later
                // tests see the switch online.
                File.WriteAllText(Switch, setting.Replace("online=true", "online=false"));
                b.Click("btnNewClaim");
                // Offline, the submit button is rendered disabled.
                Assert.Matches("name=\"[^\"]*btnSubmitClaims\"[^>]*disabled", b.Html);
                Assert.Contains("Mediswitch Offline", b.Html);
                b.PostBack("btnClaimReverse");
                // Reversing while offline ends, after any redirects, on the enquiry page.
                Assert.EndsWith("/pages/enquiry", b.Url);
            }
            finally { File.WriteAllText(Switch, setting); }
        }

        [Fact]
        public void MembershipCheckFindsAMemberComparesADependantAndImportsItIntoThePatientForm()
        {
            string t = Guid.NewGuid().ToString("N").Substring(0, 8);
            xData.SaveTyped("recId", typeof(oMedicalAdministrator), new oMedicalAdministrator { medSchemeName = "Discovery " + t, msDestinationCode = "DISC01", msMSVAllowed = true });
            xData.SaveTyped("recId", typeof(oMedicalScheme), new oMedicalScheme { code = "DH" + t, name = "Discovery Health " + t, msDestinationCode = "DISC01" });
            int surface = xData.SaveTyped("recId", typeof(oSurface), new oSurface { surface = "Register " + t, name = "Register" + t, isActive = true });
            int seq = 0;
            // Saves a field under the test surface with the next sequence and shows the text after
            // the last underscore, e.g. "PatientInformation_PatientDetails_Surname" shows
            // "Surname". It returns the recId, so tabs and sections can parent later fields.
            Func<int, int, string, int, int> add = (type, parent, name, category) => xData.SaveTyped("recId", typeof(oSurfaceField), new oSurfaceField
            { surfaceId = surface, surfaceFieldTypeId = type, parentId = parent, surfaceFieldName = name, surfaceFieldDisplay = name.Substring(name.LastIndexOf('_') + 1), sequence = ++seq, isActive = true, lookupCategory = category });
            int tab = add(1, 0, "PatientInformation", 0);
            int details = add(2, tab, "PatientInformation_PatientDetails", 0), aid = add(2, tab, "PatientInformation_MedicalAidIfapplicable", 0);
            // Lookup category whose two entries feed the gender picklist.
            int genders = xData.SaveTyped("recId", typeof(oSurfaceLookupCategory), new oSurfaceLookupCategory { lookupCategory = "Gender " + t, isActive = true });
            foreach (string g in new[] { "Male", "Female" })
                xData.SaveTyped("recId", typeof(oSurfaceLookup), new oSurfaceLookup { categoryId = genders, display = g, isActive = true });
            foreach (string f in new[] { "Surname", "FirstNames", "Initials", "DateofBirth", "IDPassportNumber" })
                add(3, details, "PatientInformation_PatientDetails_" + f, 0);
            add(6, details, "PatientInformation_PatientDetails_Gender", genders);
            add(3, aid, "PatientInformation_MedicalAidIfapplicable_DependantCode", 0);
            add(3, aid, "PatientInformation_MedicalAidIfapplicable_MembershipNumber", 0);
            add(6, aid, "PatientInformation_MedicalAidIfapplicable_MedicalAidSchemeName", 0);
            add(23, aid, "PatientInformation_MedicalAidIfapplicable_Check", 0);
            int canvas = xData.SaveTyped("recId", typeof(oCanvas), new oCanvas { name = "register~" + t, display = "Register " + t, isActive = true, isPanelShown = true });
            // The canvas shows the surface through its metadata row, with the surface's recId as
            // the entity.
            xData.SaveTyped("recId", typeof(oCanvasMetaData), new oCanvasMetaData { canvasId = canvas, moduleId = 2, entityId = surface, isActive = true, sequence = 1 });

            Browser b = SurfaceTests.Staff();
            b.Get("/pages/register~" + t);
            b.Click("btnNew");
            Assert.Contains("color:Green", b.Html);
            // as the browser posts them: a picklist and the window's steps refresh their own panels, never the one around the window
            string female = System.Text.RegularExpressions.Regex.Match(b.Html, "<option value=\"(\\d+)\">Female<").Groups[1].Value;
            // Each partial answer must carry no "|error|" entry; Browser merges its panels and
            // hidden fields into Html for the next step.
            b.Async("upPatientInformation_PatientDetails", "PatientInformation_PatientDetails_Gender", BillingTests.F("PatientInformation_PatientDetails_Gender", female));
            Assert.DoesNotContain("|error|", b.Delta);
            b.Async("upPatientInformation_MedicalAidIfapplicable", "btnMediswitch");
            // Opening the window answers with the script that shows the modal, not with a full
            // page.
            Assert.Contains("$('#modMediSwitchMSV').modal();", b.Delta);
            // Controls inside the check window are named with its "mediswitchMSV1$" prefix.
            b.Async("upMediSwitchMSV", "mediswitchMSV1$btnSearch", BillingTests.F("mediswitchMSV1$ddMedicalAids", "DISC01", "mediswitchMSV1$txtMemberNo", "1234567"));
            Assert.Contains(b.Panels, p => p.EndsWith("_upMediSwitchMSV"));
            Assert.DoesNotContain(b.Panels, p => p.EndsWith("_upCanvasSurface"));
            // The dependant options carry pipe-separated values beginning "P|01|", HTML-encoded in
            // the page, hence the decode before posting one back.
            string ravi = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(b.Html, "<option value=\"(P\\|01[^\"]*)\"").Groups[1].Value);
            Assert.StartsWith("P|01|Naidoo|R|Ravi", ravi);
            // A surname typed differently from the switch's lets the window show the typed value
            // beside the returned one.
            b.Async("upMediSwitchMSV", "ddPatientDetails", BillingTests.F("mediswitchMSV1$ddPatientDetails", ravi, "PatientInformation_PatientDetails_Surname", "Naidu"));
            Assert.Contains(">Naidu<", b.Html);
            Assert.Contains(">03/06/2010<", b.Html);
            // Each ticked checkbox brings one returned value into the patient form, read back
            // below through Value.
            b.Async("upMediSwitchMSV", "mediswitchMSV1$btnImport", BillingTests.F("mediswitchMSV1$chkSurname", "on", "mediswitchMSV1$chkFullName", "on", "mediswitchMSV1$chkDoB", "on",
                "mediswitchMSV1$chkDependantCode", "on", "mediswitchMSV1$chkMedAidNo", "on", "mediswitchMSV1$chkGender", "on"));
            Assert.DoesNotContain("|error|", b.Delta);
            Assert.Equal("Naidoo", b.Value("PatientInformation_PatientDetails_Surname"));
            Assert.Equal("Ravi", b.Value("PatientInformation_PatientDetails_FirstNames"));
            Assert.Equal("03/06/2010", b.Value("PatientInformation_PatientDetails_DateofBirth"));
            Assert.Equal("01", b.Value("PatientInformation_MedicalAidIfapplicable_DependantCode"));
            Assert.Equal("1234567", b.Value("PatientInformation_MedicalAidIfapplicable_MembershipNumber"));
            // The scheme picklist selects the scheme whose destination code the search used.
            Assert.Contains(">Discovery Health " + t + "<", b.Html);

            // A full Click rather than Async; an unknown number gives the no-patient message.
            b.Click("mediswitchMSV1$btnSearch", BillingTests.F("mediswitchMSV1$ddMedicalAids", "DISC01", "mediswitchMSV1$txtMemberNo", "5550000"));
            Assert.Contains("No Valid Patient Information Found.", b.Html);
        }
    }
}
