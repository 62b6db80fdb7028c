/*
 * STAND-IN for the Mediswitch claims switch (the outside server that passes membership checks and claims to the medical
 * schemes). That server is not here, so this plain stand-in is compiled into the site in its place. It answers in the
 * record format the site's client (framework_business/MediSwitch.cs) sends and parses, from what it is sent:
 *  - a membership check (MSV) answers from the small member list in stubs/mediswitch/switch.txt; an unknown number, none found;
 *  - a claim is accepted with the amounts it claims, when the member is on the list; otherwise the patient's claim is
 *    rejected; a scheme marked "delayed" answers only when asked again (the client's ProcessDelayed);
 *  - a reversal is accepted;
 *  - online=false in switch.txt takes it offline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace framework_business
{
    internal static class mediswitchServer
    {
        private static string[][] Lines()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "mediswitch", "switch.txt");
            return File.ReadAllLines(file).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split('|')).ToArray();
        }

        public static bool Online
        {
            get { return Lines().Any(l => l[0].Trim() == "online=true"); }
        }

        private static string Now { get { return DateTime.Now.ToString("yyyyMMddHHmm"); } }

        /// <summary>answers a request: the first record names it (MSV, CLAIM, POLL, REVERSAL)</summary>
        public static string Send(string request)
        {
            if (!Online) throw new IOException("The switch did not answer.");
            string[][] records = request.Split('\n').Select(l => l.Trim().Split('|')).ToArray();
            switch (records[0][1])
            {
                case "MSV": return Verify(records);
                case "CLAIM": return Claim(records, false);
                case "POLL": return Claim(records, true);
                case "REVERSAL": return Reverse(records);
                default: return "H|ERROR|" + Now + "\nX|0|99|Unknown request";
            }
        }

        private static string[] Record(string[][] records, string type)
        {
            return records.FirstOrDefault(r => r[0] == type) ?? new string[12];
        }

        private static string Verify(string[][] records)
        {
            string[] m = Record(records, "M");
            string[][] known = Lines();
            string[] scheme = known.FirstOrDefault(l => l[0] == "scheme" && l[1] == m[1]);
            List<string[]> members = known.Where(l => l[0] == "member" && l[1] == m[1] && l[2] == m[2]).ToList();
            StringBuilder answer = new StringBuilder("H|MSV|" + Now + "\nS|" + m[1] + "\n");
            if (members.Count > 0)
            {
                // M record: the main member, with the scheme's name in field 15
                string[] main = members[0];
                answer.Append("M|" + main[2] + "|" + main[4] + "|" + main[5] + "|" + main[6] + "|||||||||||" + (scheme != null ? scheme[2] : "") + "\n");
                foreach (string[] p in members)
                    answer.Append("P|" + p[3] + "|" + p[4] + "|" + p[5] + "|" + p[6] + "|" + p[7] + "|" + p[8] + "|" + p[9] + "|" + p[10] + "|" + p[11] + "|" + p[12] + "\n");
            }
            answer.Append("RV|" + (members.Count > 0 ? "02" : "01") + "||Membership as held by the switch on " + DateTime.Today.ToString("dd/MM/yyyy") + "|||02\nE|" + members.Count);
            return answer.ToString();
        }

        private static string Claim(string[][] records, bool poll)
        {
            string[] m = Record(records, "M"), c = Record(records, "C");
            string[][] known = Lines();
            string[] scheme = known.FirstOrDefault(l => l[0] == "scheme" && l[1] == m[1]);
            bool member = known.Any(l => l[0] == "member" && l[1] == m[1] && l[2] == m[2]);
            StringBuilder answer = new StringBuilder("H|RESPONSE|" + Now + "\n");
            List<string[]> lines = records.Where(r => r[0] == "L").ToList();
            if (!member)
            {
                answer.Append("R|" + c[1] + "|01|01|03|N|Rejected: member not found\n");
                foreach (string[] l in lines)
                    answer.Append("X|" + l[1] + "|01|Member " + m[2] + " is not a member of " + m[1] + "\n");
            }
            else if (scheme != null && scheme[3] == "delayed" && !poll)
                answer.Append("R|" + c[1] + "|02|02|00|N|Queued\n");
            else
            {
                answer.Append("R|" + c[1] + "|02|01|04|Y|Fully paid\n");
                foreach (string[] l in lines)
                    answer.Append("D|" + l[1] + "|" + l[4] + "|" + l[4] + "|0.00\n");
            }
            answer.Append("E|" + lines.Count);
            return answer.ToString();
        }

        private static string Reverse(string[][] records)
        {
            return "H|RESPONSE|" + Now + "\nR|" + Record(records, "C")[1] + "|02|01|06|N|Reversed\nE|0";
        }
    }
}
