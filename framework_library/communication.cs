/*
 * Sends one e-mail through System.Net.Mail by building a MailMessage from an oEmail. When the
 * configured smtp section asks for a pickup directory, a relative folder is resolved against the
 * site root and created before sending. Any failure is logged through exception.HandleException
 * with the recipients and reported as false.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web.Hosting;

namespace framework_library
{
    /// <summary>
    /// sends e-mail with System.Net.Mail and the SMTP settings of web.config (by default a pickup folder of the site)
    /// </summary>
    public static class communication
    {
        public static bool SendAnEmail(oEmail email)
        {
            try
            {
                using (MailMessage message = new MailMessage())
                using (SmtpClient client = new SmtpClient())
                {
                    message.From = new MailAddress(email.fromAddress);
                    foreach (string to in email.toAddress.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        message.To.Add(to.Trim());
                    foreach (string bcc in (email.bccAddress ?? "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        message.Bcc.Add(bcc.Trim());
                    message.Subject = email.Subject;
                    message.Body = email.Body;
                    // The body is always sent as HTML.
                    message.IsBodyHtml = true;
                    foreach (string file in email.Attachments)
                        message.Attachments.Add(new Attachment(file));

                    SmtpSection smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                    // Other delivery methods leave the client as SmtpClient configures itself from
                    // the same settings.
                    if (smtp != null && smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        string folder = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
                        client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        // A relative folder such as "mail" becomes "~/mail" under the site root; a
                        // rooted path is used as it is.
                        client.PickupDirectoryLocation = Path.IsPathRooted(folder) ? folder : HostingEnvironment.MapPath("~/" + folder);
                        Directory.CreateDirectory(client.PickupDirectoryLocation);
                    }
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The recipient list goes in the user column of the error log.
                exception.HandleException("communication:", "SendAnEmail", ex.Message, email.toAddress);
                return false;
            }
        }
    }
}
