/*
 * Talks to the claims switch through mediswitchServer, building each request as newline-separated,
 * pipe-delimited records: an H header first, then records such as M, C, L and E. Each exchange is
 * stored through xData in the pal_ tables. A claim reads the invoice's visible TI lines, sends
 * them, marks them claimSent, logs the request and hands the answer to KeepResponse. A reversal is
 * logged the same way and clears claimSent. KeepResponse parses the R, D and X records of an
 * answer into a response header, per-line details and their errors, and flags the log as queued
 * when the switch says so; ProcessDelayed later polls those queued logs.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using framework_library;

namespace framework_business
{
    /// <summary>
    /// the site's client of the MediSwitch claims switch: membership verification (MSV), claims, reversals and the
    /// responses the switch delayed. It writes the requests as "|"-delimited records, one a line, and keeps the claim log,
    /// the responses and their errors that the enquiry's claim views read.
    /// </summary>
    public class MediSwitch
    {
        /// <summary>
        /// Dates go to the switch as eight digits, year first, with no separators and no time.
        /// </summary>
        private static string Date(DateTime date) { return date.ToString("yyyyMMdd"); }

        /// <summary>
        /// Two decimals with a point whatever the server's culture, so 1234.5 is sent as 1234.50
        /// and never as 1234,50.
        /// </summary>
        private static string Amount(decimal amount) { return amount.ToString("0.00", CultureInfo.InvariantCulture); }

        /// <summary>
        /// The recId of the session's user, falling back to the admin entry when no user is stored.
        /// It is 0 when there is no HTTP context or neither entry is set.
        /// </summary>
        private static int UserId()
        {
            HttpContext context = HttpContext.Current;
            // The ?? binds tighter than the conditional, so the admin entry is read only when
            // there is a context and no user entry.
            object user = context == null ? null : context.Session["user"] ?? context.Session["admin"];
            return user == null ? 0 : ((oUser)user).recId;
        }

        /// <summary>whether the switch answers</summary>
        public bool isOnline()
        {
            return mediswitchServer.Online;
        }

        /// <summary>the switch's records of a member and its dependants (MSV); an unknown number gives no P records</summary>
        public string MSVPatientDataSingle(string destinationCode, string memberNumber, string dependantCode)
        {
            // Two records: the H header with the send time to the minute, and the M record with
            // destination, member and dependant.
            string response = mediswitchServer.Send("H|MSV|" + DateTime.Now.ToString("yyyyMMddHHmm") + "\nM|" + destinationCode + "|" + memberNumber + "|" + dependantCode);
            // Every lookup is logged, found or not. isFound looks for a P record after the first
            // line, so a reply without P records, as for an unknown member, is logged as not
            // found.
            xData.SaveTyped("recId", typeof(oMSVLog), new oMSVLog
            {
                destinationCode = destinationCode, memberNo = memberNumber, isFound = response.Contains("\nP|"), responseText = response, dateSent = DateTime.Now
            }, "pal_", false);
            return response;
        }

        /// <summary>
        /// claims the invoice of an account line: its visible lines are sent (again only when resubmit is set), marked sent, and the answer is kept.
        /// Returns the switch's answer (records holding "|"), or the reason nothing was claimed.
        /// </summary>
        public string ClaimPatientDataSingle(oAccount line, bool resubmit)
        {
            // Checked before any database read, so an offline switch leaves the lines and logs
            // untouched.
            if (!isOnline()) return "The switch is offline.";
            // The account line passed in only supplies the invoice number. The claim covers that
            // invoice's visible lines of procedure type TI, in sequence order.
            ArrayList lines = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "invoiceNo,isVisible,procedureType", line.invoiceNo + ",1,TI", "sequence", "pal_", false);
            if (lines.Count == 0) return "The invoice has no lines to claim.";
            // Any line already sent blocks a fresh claim of the whole invoice; resubmit skips this
            // check and sends every line again.
            if (!resubmit && lines.Cast<oAccount>().Any(l => l.claimSent)) return "The invoice was claimed already.";
            // Member, patient and service details come from the first line in sequence order; the
            // other lines add only their L records.
            oAccount first = (oAccount)lines[0];
            string destination = "";
            // When several schemes share the code, the last one read wins; with none the M record
            // carries an empty destination.
            foreach (oMedicalScheme scheme in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalScheme), "code", first.medCode, "", "pal_", false))
                destination = scheme.msDestinationCode;

            // Header, member, claim, one L per line, then the trailer, each record on its own
            // line.
            StringBuilder request = new StringBuilder("H|CLAIM|" + DateTime.Now.ToString("yyyyMMddHHmm") + "|" + first.practiceNo + "\n");
            request.Append("M|" + destination + "|" + first.medAidNumber + "|" + first.patientCode + "|" + first.patientSurname + "|" + first.patientInitials + "|" + Date(first.birthDate) + "\n");
            request.Append("C|" + first.invoiceNo + "|" + Date(first.dateOfService) + "|" + first.icd1 + "|" + first.placeOfService + "\n");
            foreach (oAccount l in lines)
                request.Append("L|" + l.recId + "|" + l.procedureCode + "|" + l.qty.ToString(CultureInfo.InvariantCulture) + "|" + Amount(l.amount) + "\n");
            // The trailer holds the number of L records, e.g. E|3 for three lines.
            request.Append("E|" + lines.Count);

            string response;
            // A failed send returns before anything is marked or logged, so the invoice can be
            // claimed again without resubmit.
            try { response = mediswitchServer.Send(request.ToString()); }
            catch (Exception ex) { return "The switch did not answer: " + ex.Message; }

            // Lines are marked sent once the switch has answered, whatever the answer says, a
            // queued one included.
            foreach (oAccount l in lines)
            {
                l.claimSent = true;
                xData.UpdateTyped("recId", l.recId.ToString(), typeof(oAccount), l, "pal_", false);
            }
            oMSClaimLog log = new oMSClaimLog
            {
                surfaceItemId = first.surfaceItemId, invoiceNo = first.invoiceNo, transactionType = "CLAIM", requestText = request.ToString(),
                dateSent = DateTime.Now, userId = UserId()
            };
            // The log's recId must be set before KeepResponse, which updates the log by that key
            // and links the response header to it.
            log.recId = xData.SaveTyped("recId", typeof(oMSClaimLog), log, "pal_", false);
            KeepResponse(log, response);
            return response;
        }

        /// <summary>reverses a claim by its log id: the reversal is logged and the invoice's lines can be claimed again</summary>
        public string ReverseClaim(string claimLogId)
        {
            if (!isOnline()) return "The switch is offline.";
            // The lookup is by key, so the loop returns on the first log it finds.
            foreach (oMSClaimLog claim in xData.GetTypedByCriteriaSpecific("recId", typeof(oMSClaimLog), "recId", claimLogId, "", "pal_", false))
            {
                // A reversal names only the invoice, with an E trailer of zero lines.
                string request = "H|REVERSAL|" + DateTime.Now.ToString("yyyyMMddHHmm") + "\nC|" + claim.invoiceNo + "\nE|0";
                string response = mediswitchServer.Send(request);
                oMSClaimLog log = new oMSClaimLog
                {
                    surfaceItemId = claim.surfaceItemId, invoiceNo = claim.invoiceNo, transactionType = "REVERSAL", requestText = request,
                    dateSent = DateTime.Now, userId = UserId()
                };
                log.recId = xData.SaveTyped("recId", typeof(oMSClaimLog), log, "pal_", false);
                KeepResponse(log, response);
                // Unlike a claim, this clears claimSent on every TI line of the invoice, visible
                // or not.
                foreach (oAccount l in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "invoiceNo,procedureType", claim.invoiceNo + ",TI", "", "pal_", false))
                {
                    l.claimSent = false;
                    xData.UpdateTyped("recId", l.recId.ToString(), typeof(oAccount), l, "pal_", false);
                }
                return response;
            }
            return "The claim was not found.";
        }

        /// <summary>asks the switch again for the responses it delayed (queued claims)</summary>
        public void ProcessDelayed()
        {
            // Queued logs are polled oldest first, by recId.
            foreach (oMSClaimLog log in xData.GetTypedByCriteriaSpecific("recId", typeof(oMSClaimLog), "isQueued", "1", "recId", "pal_", false))
            {
                string[] request = log.requestText.Split('\n');
                // The stored request is resent with its header renamed, e.g. H|CLAIM|time|practice
                // becomes H|POLL|time|practice. A header other than CLAIM is sent as stored.
                request[0] = request[0].Replace("H|CLAIM|", "H|POLL|");
                // KeepResponse adds a new response header on each poll that has an R record. It
                // clears isQueued once the answer has no R record or a status other than Queued.
                KeepResponse(log, mediswitchServer.Send(string.Join("\n", request)));
            }
        }

        /// <summary>keeps the answer on the log, with its response, response lines and their errors</summary>
        private static void KeepResponse(oMSClaimLog log, string response)
        {
            // Each line is trimmed, dropping a trailing carriage return, and split on |, so the
            // first field is the record letter.
            string[][] records = response.Split('\n').Select(l => l.Trim().Split('|')).ToArray();
            // Only the first R record counts. By position its fields are reference, responding
            // party, delivery type, result code, reversal flag and, at index 6, the status kept as
            // claimResponse.
            string[] r = records.FirstOrDefault(x => x[0] == "R");
            log.responseText = response;
            log.claimResponse = r == null ? "No response" : r[6];
            log.isQueued = r != null && r[6] == "Queued";
            // The log is updated before the R check, so a reply without R still keeps its text,
            // with No response as the status.
            xData.UpdateTyped("recId", log.recId.ToString(), typeof(oMSClaimLog), log, "pal_", false);
            if (r == null) return;

            oMSClaimResponse header = new oMSClaimResponse
            {
                claimLogId = log.recId, claimRefNo = r[1], respondingParty = r[2], msDeliveryTypeInd = r[3], responseResultCode = r[4],
                reversalAllowed = r[5] == "Y", dateReceived = DateTime.Now
            };
            header.recId = xData.SaveTyped("recId", typeof(oMSClaimResponse), header, "pal_", false);
            // One detail is kept for each line id named by a D or X record, in first-seen order.
            foreach (string lineId in records.Where(x => x[0] == "D" || x[0] == "X").Select(x => x[1]).Distinct())
            {
                // A line named only by X records gets zero amounts, so its errors still hang off a
                // detail.
                string[] d = records.FirstOrDefault(x => x[0] == "D" && x[1] == lineId) ?? new string[] { "D", lineId, "0", "0", "0" };
                oMSClaimResponseDetail detail = new oMSClaimResponseDetail
                {
                    responseId = header.recId, accountId = int.Parse(lineId), treatmentClaimedAmount = utils.DecimalParse(d[2]),
                    authAmountToProvider = utils.DecimalParse(d[3]), patientLiableAmount = utils.DecimalParse(d[4])
                };
                detail.recId = xData.SaveTyped("recId", typeof(oMSClaimResponseDetail), detail, "pal_", false);
                // Every X record of the line becomes an error row: code at index 2, description at
                // index 3.
                foreach (string[] x in records.Where(x => x[0] == "X" && x[1] == lineId))
                    xData.SaveTyped("recId", typeof(oMSClaimResponseError), new oMSClaimResponseError { detailId = detail.recId, errorCode = x[2], errorDescription = x[3] }, "pal_", false);
            }
        }
    }
}
