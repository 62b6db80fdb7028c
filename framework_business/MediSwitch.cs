namespace framework_business
{
    /// <summary>
    /// the client of the MediSwitch claims switch, with only the members its callers use so that they compile. The real
    /// client (membership verification, claims, reversals and delayed responses) is written by issue 11 ("Medical-aid
    /// claims"); until then it is offline: it sends nothing and answers with empty results.
    /// </summary>
    public class MediSwitch
    {
        /// <summary>issue 11 writes it: whether the switch answers; offline until then</summary>
        public bool isOnline()
        {
            return false;
        }

        /// <summary>issue 11 writes it: a member's details from a membership verification (MSV); empty until then</summary>
        public string MSVPatientDataSingle(string medSchemeCode, string memberNumber, string dependantCode)
        {
            return "";
        }

        /// <summary>issue 11 writes it: submits an account's claim; its answer holds "|" on success, otherwise the error. Empty until then</summary>
        public string ClaimPatientDataSingle(oAccount account, bool resubmit)
        {
            return "";
        }

        /// <summary>issue 11 writes it: reverses a claim by its log id; empty until then</summary>
        public string ReverseClaim(string claimLogId)
        {
            return "";
        }

        /// <summary>issue 11 writes it: fetches the responses the switch delayed; does nothing until then</summary>
        public void ProcessDelayed()
        {
        }
    }
}
