// Stand-in for Aspose.Email.Mapi, part of a paid, licensed library that this project may not use:
// only the members that PDFCreator and its callers use. The MsgReader package reads the .msg file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MsgReader.Outlook;

namespace Aspose.Email.Mapi
{
    // The MAPI recipient types, numbered as the .msg file stores them.
    public enum MapiRecipientType
    {
        MAPI_TO = 1,
        MAPI_CC = 2,
        MAPI_BCC = 3
    }

    public class MapiRecipient
    {
        public MapiRecipientType RecipientType { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }

    public class MapiAttachment
    {
        public string FileName { get; set; }
        internal byte[] Data { get; set; }

        public string Extension
        {
            get
            {
                return Path.GetExtension(FileName);
            }
        }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Data);
        }
    }

    public class MapiMessage
    {
        private string html;
        private string text;

        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public DateTime DeliveryTime { get; set; }
        public string Subject { get; set; }
        public List<MapiRecipient> Recipients { get; set; }
        public List<MapiAttachment> Attachments { get; set; }

        public static MapiMessage Load(string path)
        {
            using (Storage.Message msg = new Storage.Message(path))
            {
                MapiMessage message = new MapiMessage();
                message.SenderName = msg.Sender?.DisplayName;
                message.SenderEmailAddress = msg.Sender?.Email;
                message.DeliveryTime = msg.ReceivedOn.HasValue ? msg.ReceivedOn.Value.LocalDateTime : default(DateTime);
                message.Subject = msg.Subject;
                message.Recipients = msg.Recipients.Select(recipient => new MapiRecipient { RecipientType = (MapiRecipientType)recipient.Type.GetValueOrDefault(), DisplayName = recipient.DisplayName, EmailAddress = recipient.Email }).ToList();
                message.Attachments = msg.Attachments.OfType<Storage.Attachment>().Select(attachment => new MapiAttachment { FileName = attachment.FileName, Data = attachment.Data }).ToList();
                message.html = msg.BodyHtml;
                message.text = msg.BodyText;
                return message;
            }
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
