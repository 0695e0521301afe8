// Stand-in for Aspose.Email, a paid, licensed library that this project may not use: only the
// members that PDFCreator and its callers use. The MsgReader package reads the .eml file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MsgReader.Mime.Header;

namespace Aspose.Email
{
    public enum MailMessageSaveType
    {
        HtmlFormat
    }

    public class SaveOptions
    {
        /// <summary>
        /// This stub returns a plain SaveOptions and ignores the type, whereas Aspose.Email returns
        /// a subclass for the chosen format, such as HtmlSaveOptions.
        /// </summary>
        public static SaveOptions CreateSaveOptions(MailMessageSaveType type)
        {
            return new SaveOptions();
        }

        internal static void SaveHtml(string path, string html, string text)
        {
            if (string.IsNullOrEmpty(html))
            {
                html = WebUtility.HtmlEncode(text ?? "").Replace("\n", "<br>\n");
            }
            File.WriteAllText(path, html, new UTF8Encoding(false));
        }
    }

    public class MailAddress
    {
        public string DisplayName { get; set; }
        public string Address { get; set; }
    }

    public class MailAddressCollection : List<MailAddress>
    {
    }

    public class Attachment
    {
        public string Name { get; set; }
        internal byte[] Content { get; set; }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Content);
        }
    }

    public class MailMessage
    {
        private string html;
        private string text;

        public MailAddress From { get; set; }
        public DateTime Date { get; set; }
        public MailAddressCollection To { get; set; }
        public MailAddressCollection CC { get; set; }
        public MailAddressCollection Bcc { get; set; }
        public string Subject { get; set; }
        public List<Attachment> Attachments { get; set; }

        public static MailMessage Load(string path)
        {
            MsgReader.Mime.Message mime = MsgReader.Mime.Message.Load(new FileInfo(path));
            MailMessage message = new MailMessage();
            message.From = new MailAddress { DisplayName = mime.Headers.From?.DisplayName, Address = mime.Headers.From?.Address };
            message.Date = mime.Headers.DateSent.LocalDateTime;
            message.To = ToCollection(mime.Headers.To);
            message.CC = ToCollection(mime.Headers.Cc);
            message.Bcc = ToCollection(mime.Headers.Bcc);
            message.Subject = mime.Headers.Subject;
            message.Attachments = mime.Attachments.Select(part => new Attachment { Name = part.FileName, Content = part.Body }).ToList();
            message.html = mime.HtmlBody?.GetBodyAsText();
            message.text = mime.TextBody?.GetBodyAsText();
            return message;
        }

        private static MailAddressCollection ToCollection(List<RfcMailAddress> addresses)
        {
            MailAddressCollection collection = new MailAddressCollection();
            foreach (RfcMailAddress address in addresses)
            {
                collection.Add(new MailAddress { DisplayName = address.DisplayName, Address = address.Address });
            }
            return collection;
        }

        /// <summary>
        /// This stub ignores options and always writes the HTML body, or the encoded text body when
        /// there is no HTML, whereas Aspose.Email picks the output format from options.
        /// </summary>
        public void Save(string path, SaveOptions options)
        {
            SaveOptions.SaveHtml(path, html, text);
        }
    }
}
