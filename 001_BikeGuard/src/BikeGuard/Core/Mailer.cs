/*
 * Sends mail over SMTP using settings from IMailSettings. SendMail stamps the sender, falls back
 * to the debug recipients when none are set, and lets send failures propagate. The SendMailError
 * overloads build an error report for the error recipients, then log any failure and return false.
 * Every send goes through Send, which applies the host, an optional port and optional credentials
 * per message.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace BikeGuard.Core
{
    public class Mailer : IMailer
    {
        private readonly IMailSettings m_settings;

        public Mailer(IMailSettings settings)
        {
            m_settings = settings;
        }

        /// <summary>
        /// Odesle mail, bez prijemce jde na ladici adresy. Pri chybe vyhodi vyjimku.
        /// </summary>
        public bool SendMail(MailMessage msg)
        {
            msg.From = new MailAddress(m_settings.MailFrom);
            // Only an empty To list is filled; Cc and Bcc are not considered.
            if (msg.To.Count == 0)
                AddRecipients(msg, m_settings.DebugMails);
            Send(msg);
            return true;
        }

        public bool SendMailError(string subjekt, string message, Exception err = null)
        {
            try
            {
                using (var msg = new MailMessage())
                {
                    msg.From = new MailAddress(m_settings.MailFromError);
                    AddRecipients(msg, m_settings.ErrRecipientsMails);
                    msg.Subject = subjekt;
                    // When an exception is given, its text follows the message after Log.CR.
                    msg.Body = message + (err == null ? "" : Log.CR + Log.ConvertExceptionToText(err));
                    Send(msg);
                }
                return true;
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, so reporting a failure cannot raise
                // another one.
                Log.WriteLog(ELogLevel.ERROR, "SendMailError: " + Log.ConvertExceptionToText(e));
                return false;
            }
        }

        public bool SendMailError(Exception err)
        {
            // The exception message becomes the body text; the subject is the generic application
            // error one.
            return SendMailError(err.Message, err);
        }

        public bool SendMailError(string message, Exception err = null)
        {
            return SendMailError(ViewRes.Texts.AppName + ": " + ViewRes.Texts.error, message, err);
        }

        private static void AddRecipients(MailMessage msg, System.Collections.Generic.IEnumerable<string> recipients)
        {
            // Blank entries are skipped and the rest are trimmed before being added.
            foreach (var mail in recipients)
                if (!string.IsNullOrWhiteSpace(mail))
                    msg.To.Add(mail.Trim());
        }

        private void Send(MailMessage msg)
        {
            using (var client = new SmtpClient(m_settings.SmtpHost))
            {
                if (m_settings.SmtpPort.HasValue)
                    client.Port = m_settings.SmtpPort.Value;
                // With no login, the client sends without explicit credentials.
                if (!string.IsNullOrEmpty(m_settings.SmtpLogin))
                    client.Credentials = new NetworkCredential(m_settings.SmtpLogin, m_settings.SmtpPassword);
                client.Send(msg);
            }
        }
    }
}
