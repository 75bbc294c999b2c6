/*
 * Tests Mailer against a local SMTP listener. The tests cover delivery to the given recipient, the
 * debug recipients when a message has none, error mails going to their own recipients with the
 * exception text, and how an unreachable server is reported.
 */
using System;
using System.Net.Mail;
using BikeGuard.Core;
using Xunit;

namespace BikeGuard.Tests
{
    public class MailTests
    {
        [Fact]
        public void Mailer_SendsToRecipientOrDebugRecipients()
        {
            TestDatabase.NewRequest();
            using (var smtp = new SmtpListener(2526))
            {
                // Only the port is overridden, and the sender address comes from the configured
                // defaults.
                var mailer = new Mailer(new MailSettings { SmtpPort = (short)smtp.Port });
                using (var msg = new MailMessage { Subject = "Hello", Body = "Body text" })
                {
                    msg.To.Add("owner@example.cz");
                    Assert.True(mailer.SendMail(msg));
                }
                var mail = smtp.WaitForMessage();
                Assert.Contains("RCPT TO:<owner@example.cz>", mail);
                Assert.Contains("From: bikeguard@localhost", mail);
                Assert.Contains("Body text", mail);

                // Clearing the messages lets the next wait return only the mail that follows.
                smtp.Messages.Clear();
                // A message with no recipients goes to the debug recipients instead.
                using (var msg = new MailMessage { Subject = "No recipient", Body = "x" })
                    mailer.SendMail(msg);
                Assert.Contains("RCPT TO:<admin@localhost>", smtp.WaitForMessage());
            }
        }

        [Fact]
        public void Mailer_SendMailErrorGoesToErrorRecipientsAndReportsFailure()
        {
            TestDatabase.NewRequest();
            using (var smtp = new SmtpListener(2526))
            {
                // error recipients of their own, apart from the debug recipients
                var kept = TestDatabase.SetAppSetting("MailErrorRecipients", "errors@localhost");
                var mailer = new Mailer(new MailSettings { SmtpPort = (short)smtp.Port });
                TestDatabase.SetAppSetting("MailErrorRecipients", kept);
                // The error mail carries the exception message and uses a separate sender address.
                Assert.True(mailer.SendMailError("Import failed", new InvalidOperationException("disk full")));
                var mail = smtp.WaitForMessage();
                Assert.Contains("RCPT TO:<errors@localhost>", mail);
                Assert.Contains("From: bikeguard-error@localhost", mail);
                Assert.Contains("disk full", mail);
            }

            // Nothing listens on port 1. SendMailError reports the failure as false, while
            // SendMail lets the exception through.
            var closed = new Mailer(new MailSettings { SmtpPort = 1 });
            Assert.False(closed.SendMailError(new InvalidOperationException("x")));
            using (var msg = new MailMessage { Subject = "s", Body = "b" })
                Assert.ThrowsAny<Exception>(() => closed.SendMail(msg));
        }
    }
}
