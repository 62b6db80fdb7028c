using System;
using System.Collections.Generic;

namespace framework_library
{
    /// <summary>an e-mail to send: addresses are ";"-separated lists, attachments are file paths</summary>
    [Serializable]
    public class oEmail
    {
        public string fromAddress { get; set; } = "";
        public string toAddress { get; set; } = "";
        public string bccAddress { get; set; } = "";
        public string Subject { get; set; } = "";
        public string Body { get; set; } = "";
        public List<string> Attachments { get; set; } = new List<string>();
    }
}
