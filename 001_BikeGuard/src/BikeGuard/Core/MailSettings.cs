/*
 * Builds the mail configuration from the web.config appSettings section when constructed, filling
 * in SMTP connection data, sender addresses and two recipient lists. The XML attributes describe
 * how the same properties map to a mail element when the object is serialized.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

namespace BikeGuard.Core
{
    [XmlRoot("mail")]
    public class MailSettings : IMailSettings
    {
        [Required]
        [XmlElement]
        public string SmtpHost { get; set; }

        [XmlElement]
        public short? SmtpPort { get; set; }

        [XmlElement]
        public string SmtpLogin { get; set; }

        [XmlElement]
        public string SmtpPassword { get; set; }

        [XmlElement]
        public string MailFrom { get; set; }

        /// <summary>
        /// Zdrojaova adresa pro chybove maily
        /// </summary>
        [XmlElement]
        public string MailFromError { get; set; }

        /// <summary>
        /// Nacte nastaveni z souboru
        /// </summary>
        public MailSettings()
        {
            var appSettings = ConfigurationManager.AppSettings;

            //Smtp
            SmtpHost = appSettings["SmtpHost"];
            // short.Parse throws when SmtpPort is missing, not a number or outside the short
            // range, so construction fails instead of leaving the nullable port empty.
            SmtpPort = short.Parse(appSettings["SmtpPort"]);
            SmtpLogin = appSettings["SmtpLogin"];
            SmtpPassword = appSettings["SmtpPassword"];
            MailFrom = appSettings["MailFrom"];
            MailFromError = appSettings["MailFromError"];
            // Comma and semicolon both separate recipients, so "a,b;c" yields three entries;
            // surrounding spaces are kept and a trailing separator adds an empty entry. A missing
            // key makes Split fail on null.
            DebugMails = appSettings["MailDebugRecipients"].Split(new char[]{',', ';'});
            ErrRecipientsMails = appSettings["MailErrorRecipients"].Split(new char[] { ',', ';' });
        }

        public IEnumerable<string> DebugMails { get; set; }

        public IEnumerable<string> ErrRecipientsMails { get; set; }
    }
}
