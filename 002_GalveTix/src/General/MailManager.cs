/*
 * Builds and sends e-mail over SMTP. The string-based Send overloads chain down to the fullest
 * one, which takes a fresh message from GetNewMessage with Sender as its From, attaches files by
 * path, turns the recipient text into a comma list and sends it. IsMailValid checks a recipient
 * list using the same separator rules.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace GalveTix.General
{
    public class MailManager
    {
        private SmtpClient _smtp;
        private MailAddress _sender;

        public SmtpClient Smtp
        {
            get
            {
                return _smtp;
            }
            set
            {
                _smtp = value;
            }
        }

        public MailAddress Sender
        {
            get
            {
                return _sender;
            }
            set
            {
                _sender = value;
            }
        }

        /// <summary>
        /// The parameterless SmtpClient takes its host and credentials from the application's mail
        /// settings; Sender stays null until set, and messages built before then have no From.
        /// </summary>
        public MailManager()
        {
            _smtp = new SmtpClient();
            _sender = null;
        }

        public void Send(MailMessage message)
        {
            Send(message, false);
        }

        public void Send(MailMessage message, bool requestReadRecipt)
        {
            if (requestReadRecipt)
                message.Headers.Add("Disposition-Notification-To", message.From.Address);

            Smtp.Send(message);
        }

        public void Send(string subject, string body, string receiver)
        {
            Send(subject, body, receiver, false);
        }

        public void Send(string subject, string body, string receiver, bool isBodyHtml)
        {
            Send(subject, body, receiver, isBodyHtml, null);
        }

        public void Send(string subject, string body, string receiver, 
            bool isBodyHtml, List<string> attachments)
        {
            Send(subject, body, receiver, isBodyHtml, attachments, false);
        }

        public void Send(string subject, string body, string receiver, 
            bool isBodyHtml, List<string> attachments, bool requestReadReceipt)
        {
            // Mono's MailMessage.Dispose leaves the attachments open, so they are disposed with the
            // message to release the attached files.
            using (MailMessage message = GetNewMessage())
            using (message.Attachments)
            {
                message.Subject = subject;
                message.Body = body;
                message.IsBodyHtml = isBodyHtml;

                if (attachments != null)
                {
                    // Each item is a file path; a missing file throws here, before anything is
                    // sent.
                    foreach (string item in attachments)
                        message.Attachments.Add(new Attachment(item));
                }

                receiver = receiver.Replace("/", ",");
                receiver = receiver.Replace(";", ",");
                message.To.Add(receiver);
                
                // The message is sent through Emissor.Mail, carrying the read-receipt flag.
                Emissor.Mail.Send(message, requestReadReceipt);
            }
        }

        public MailMessage GetNewMessage()
        {
            return new MailMessage()
                {
                    From = _sender
                };
        }

        public static bool IsMailValid(string address)
        {
            address = address.Replace(";", ",");
            address = address.Replace("/", ",");

            string[] addresses = address.Split(new char[] { ',' });
            bool isValid = false;
            foreach (string item in addresses)
            {
                try
                {
                    MailAddress mail = new MailAddress(item);

                    if (mail.Address != item)
                        throw new Exception();

                    isValid = true;
                }
                catch (Exception)
                {
                    // The first bad piece fails the whole list; an empty string fails because it
                    // cannot be parsed.
                    return false;
                }
            }

            return isValid;
        }


    }
}
