/*
 * Turns an email message into a PDF file. The message comes either as an Aspose.Email MailMessage
 * or as a MapiMessage, and each overload follows the same steps. It builds an HTML header block
 * with the sender, date, recipients, subject and attachment names, and saves each attachment into
 * tempPath. It saves the message body as HTML to a uniquely named temp file, puts the header in
 * front of it, and appends img tags for any attachments that are images. Finally it runs a
 * converter executable from the application folder on that file and deletes the temp HTML
 * afterwards.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net;

using Aspose.Email.Mapi;
using Aspose.Email;

using System.Text;
using System.Windows.Forms;

using System.Linq;

namespace miritia
{
    public class PDFCreator
    {
        /// <summary>
        /// Folder for the temporary HTML file and the saved attachments; each conversion sets it to
        /// the system temp path if it is null or empty, and a value set beforehand is kept.
        /// </summary>
        public string tempPath { get; set; }

        /// <summary>
        /// Makes a short hex name for the temp file by folding a new GUID's 16 bytes into one
        /// 32-bit value.
        /// </summary>
        public string GetFormNumber()
        {
            byte[] buffer = Guid.NewGuid().ToByteArray();
            // The four 32-bit words are XORed together; for example, words 0x1, 0x2, 0x4 and 0x8
            // give 0xF, which "X" formats as "F", with no zero padding, so the result is 1 to 8
            // uppercase hex digits.
            UInt32 i = BitConverter.ToUInt32(buffer, 0) ^
                       BitConverter.ToUInt32(buffer, 4) ^
                       BitConverter.ToUInt32(buffer, 8) ^
                       BitConverter.ToUInt32(buffer, 12);
            return i.ToString("X");
        }

        /// <summary>
        /// Builds a comma-separated list of only those recipients whose type matches; any exception
        /// is swallowed and the text built so far is returned.
        /// </summary>
        public string GetReciepent(MapiMessage message, MapiRecipientType type)
        {
            string str = "";
            try
            {

                foreach (MapiRecipient recipient in message.Recipients)
                {
                    if (recipient.RecipientType == type)
                    {
                        // Formats each recipient as "Name [address]" when both are present,
                        // otherwise as whichever one is present; a recipient with neither still
                        // adds a comma.
                        if (!string.IsNullOrEmpty(recipient.DisplayName) && !string.IsNullOrEmpty(recipient.EmailAddress))
                        {
                            str += recipient.DisplayName + " [" + recipient.EmailAddress + "]";
                        }
                        else if (!string.IsNullOrEmpty(recipient.DisplayName))
                        {
                            str += recipient.DisplayName;
                        }
                        else if (!string.IsNullOrEmpty(recipient.EmailAddress))
                        {
                            str += recipient.EmailAddress;
                        }
                        str += ",";
                    }
                }
                // Every recipient adds a trailing comma, so the last one is cut off; for example,
                // "A,B," becomes "A,B", and no matching recipients leaves "".
                if (str.Length > 1)
                {
                    str = str.Substring(0, str.Length - 1);
                }
            }
            catch { }
            return str;
        }

        /// <summary>
        /// Same formatting and comma trimming as the MAPI overload, but over a
        /// MailAddressCollection, with every entry included.
        /// </summary>
        public string GetReciepent(MailAddressCollection address)
        {
            string str = "";
            try
            {

                foreach (MailAddress recipient in address)
                {
                    if (!string.IsNullOrEmpty(recipient.DisplayName) && !string.IsNullOrEmpty(recipient.Address))
                    {
                        str += recipient.DisplayName + " [" + recipient.Address + "]";
                    }
                    else if (!string.IsNullOrEmpty(recipient.DisplayName))
                    {
                        str += recipient.DisplayName;
                    }
                    else if (!string.IsNullOrEmpty(recipient.Address))
                    {
                        str += recipient.Address;
                    }
                    str += ",";
                }
                if (str.Length > 1)
                {
                    str = str.Substring(0, str.Length - 1);
                }
            }
            catch { }
            return str;
        }
        /// <summary>
        /// The caller supplies FileName as the PDF output path. Errors while building the header
        /// are swallowed, while failures saving the HTML or starting the converter propagate to the
        /// caller.
        /// </summary>
        public void CreatePDFFromHTMLFile(MailMessage message, string FileName)
        {
            try
            {
                // Set lazily, so the attachment and temp file paths below both use the same
                // folder.
                if (string.IsNullOrEmpty(tempPath))
                {
                    tempPath = Path.GetTempPath();
                }

                string imgs = "";
                string tempfile = Path.Combine(tempPath, GetFormNumber() + ".html");
                string header = "<p style=\"background-color: #fff; color:#000; line-height:25px; font-family: verdana, Times, serif; font-size:12px; padding-top:8px; border-bottom: 1px solid #000;\">";
                // If any header field throws, the rest of the header is skipped, but the text
                // gathered so far is kept and closed at the end.
                try
                {
                    header += "<b>From:</b> " + WebUtility.HtmlEncode(message.From.DisplayName);
                    if (!string.IsNullOrEmpty(message.From.Address))
                    {
                        header += " [" + WebUtility.HtmlEncode(message.From.Address) + "]<br>" + Environment.NewLine;
                    }
                    else
                    {
                        header += "<br>" + Environment.NewLine;
                    }
                    header += "<b>Date:</b> " + message.Date.ToString() + "<br>" + Environment.NewLine;

                    header += "<b>To:</b> " + WebUtility.HtmlEncode(GetReciepent(message.To)) + "<br>" + Environment.NewLine;
                    // The Cc and Bcc lines only appear when the list is not empty, whereas To is
                    // always written, even if empty.
                    if (!string.IsNullOrEmpty(GetReciepent(message.CC)))
                    {
                        header += "<b>Cc:</b> " + WebUtility.HtmlEncode(GetReciepent(message.CC)) + "<br>" + Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(GetReciepent(message.Bcc)))
                    {
                        header += "<b>Bcc:</b> " + WebUtility.HtmlEncode(GetReciepent(message.Bcc)) + "<br>" + Environment.NewLine;
                    }

                    header += "<b>Subject:</b> " + WebUtility.HtmlEncode(message.Subject) + "<br>" + Environment.NewLine;

                    try
                    {
                        if (message.Attachments != null && message.Attachments.Count > 0)
                        {
                            header += "<b>Att:</b> ";
                            foreach (Attachment attachment in message.Attachments)
                            {
                                header += WebUtility.HtmlEncode(attachment.Name) + "; ";
                                // Each attachment is written to tempPath under its own file name,
                                // so an image can be referenced by a local path from the HTML.
                                string filename = GetAttachmentPath(attachment.Name);
                                attachment.Save(filename);

                                string ext = Path.GetExtension(filename).ToLowerInvariant();
                                // Only the extension decides whether an img tag is added; the
                                // file's content is not checked.
                                if (ext == ".jpg" || ext == ".jpeg" || ext == ".jfif" || ext == ".pjpeg" || ext == ".pjp" || ext == ".png" || ext == ".webp" || ext == ".gif" || ext == ".avif" || ext == ".apng" || ext == ".tiff" || ext == ".tif" || ext == ".bmp" || ext == ".heif" || ext == ".heic" || ext == ".raw" || ext == ".cr2" || ext == ".nef" || ext == ".orf")
                                {
                                    imgs += "<img src=\"" + WebUtility.HtmlEncode(filename) + "\" />";
                                }
                            }
                            header += "<br>" + Environment.NewLine;
                        }
                    }
                    catch { }

                }
                catch { }
                // Closes the header paragraph whether or not the header was built completely.
                header += "</p><br>" + Environment.NewLine;

                try
                {
                    try
                    {
                        // The message body is saved as HTML first; the header is then written
                        // before it and the image tags after it in the same file.
                        message.Save(tempfile, SaveOptions.CreateSaveOptions(MailMessageSaveType.HtmlFormat));

                        if (File.Exists(tempfile))
                        {
                            prepend(header, tempfile, imgs);
                        }
                    }
                    catch { throw; }

                    // get_exe_path returns null when the converter is absent, and
                    // File.Exists(null) is false, so no PDF is produced in that case, but the temp
                    // file is still deleted.
                    string PDFConverter = get_exe_path();
                    if (File.Exists(PDFConverter))
                    {
                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.FileName = PDFConverter;
                        psi.WorkingDirectory = Environment.SystemDirectory;
                        psi.UseShellExecute = false;
                        psi.CreateNoWindow = true;
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        // Quotes are stripped from both paths so that each one stays within its
                        // own quoted argument: input HTML first, output PDF second.
                        psi.Arguments = "\"" + EscapeArgument(tempfile) + "\" \"" + EscapeArgument(FileName) + "\"";
                        using (Process exeProcess = Process.Start(psi))
                        {
                            // The code waits here so that the temp HTML is only deleted once the
                            // converter has finished reading it.
                            exeProcess.WaitForExit();
                        }
                    }
                    // Removes only the temp HTML file; the attachments saved in tempPath are left
                    // on disk.
                    File.Delete(tempfile);
                }
                catch (Exception ex) { throw; }
            }
            catch (Exception ex) { throw; }
        }
        /// <summary>
        /// Path.GetFileName drops any directory part of the attachment name, so "a\\b\\pic.png" is
        /// saved as tempPath\\pic.png, and a null name maps to tempPath itself.
        /// </summary>
        private string GetAttachmentPath(string name)
        {
            return Path.Combine(tempPath, Path.GetFileName(name ?? ""));
        }
        /// <summary>
        /// Removes double quotes entirely rather than escaping them; null becomes "".
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return (value ?? "").Replace("\"", "");
        }
        /// <summary>
        /// Appends each segment of a path split on both slash kinds, skipping empty ones; for
        /// example, "x/y\\z" appended to "C:\\app" gives "C:\\app\\x\\y\\z".
        /// </summary>
        private static string PathCombine(string sourcePath, string append)
        {
            if (!string.IsNullOrEmpty(append))
            {
                string[] folders = append.Split(new string[] { @"\", "/" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string folder in folders)
                {
                    if (!string.IsNullOrEmpty(folder))
                    {
                        sourcePath = Path.Combine(sourcePath, folder);
                    }
                }
            }
            return sourcePath;
        }
        /// <summary>
        /// Looks for the converter next to the running application and returns its full path, or
        /// null when it is missing or the lookup throws.
        /// </summary>
        private string get_exe_path()
        {
            try
            {
                string programpath = PathCombine(System.Windows.Forms.Application.StartupPath, "wkhtmltopdf.exe");

                if (System.IO.File.Exists(programpath))
                {
                    return programpath;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Concatenates three arrays in order; for lengths 3, 5 and 2 the result has 10 bytes, with
        /// the second array at offset 3 and the third at offset 8.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second, byte[] third)
        {
            byte[] ret = new byte[first.Length + second.Length + third.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            Buffer.BlockCopy(third, 0, ret, first.Length + second.Length,
                                    third.Length);
            return ret;
        }

        /// <summary>
        /// Rewrites the file as start + original bytes + end, encoding both strings with
        /// Encoding.Default; any I/O error is swallowed and the file is left unchanged.
        /// </summary>
        public void prepend(string start, string file, string end)
        {
            try
            {
                byte[] bytestart = System.Text.Encoding.Default.GetBytes(start);

                byte[] bytes = File.ReadAllBytes(file);

                byte[] byteend = System.Text.Encoding.Default.GetBytes(end);
                // An empty file is left as it is, so no header or images are added to an empty
                // body.
                if (bytes.Count() > 0)
                {
                    File.WriteAllBytes(file, PDFCreator.Combine(bytestart, bytes, byteend));
                }
            }
            catch { }
        }
        /// <summary>
        /// MAPI counterpart of the MailMessage overload: sender, date and recipients come from MAPI
        /// properties, and recipients are filtered by MapiRecipientType.
        /// </summary>
        public void CreatePDFFromHTMLFile(MapiMessage message, string FileName)
        {
            try
            {
                if (string.IsNullOrEmpty(tempPath))
                {
                    tempPath = Path.GetTempPath();
                }
                string tempfile = Path.Combine(tempPath, GetFormNumber() + ".html");

                string imgs = "";
                string header = "<p style=\"background-color: #fff; color:#000;line-height:25px; font-family: verdana, Times, serif; font-size:12px; padding-top:8px; border-bottom: 1px solid #000;\">";
                try
                {
                    header += "<b>From:</b> " + WebUtility.HtmlEncode(message.SenderName);
                    if (!string.IsNullOrEmpty(message.SenderEmailAddress))
                    {
                        header += " [" + WebUtility.HtmlEncode(message.SenderEmailAddress) + "]<br>" + Environment.NewLine;
                    }
                    else
                    {
                        header += "<br>" + Environment.NewLine;
                    }
                    // Uses the delivery time as the displayed date.
                    header += "<b>Date:</b> " + message.DeliveryTime.ToString() + "<br>" + Environment.NewLine;

                    header += "<b>To:</b> " + WebUtility.HtmlEncode(GetReciepent(message, MapiRecipientType.MAPI_TO)) + "<br>" + Environment.NewLine;
                    if (!string.IsNullOrEmpty(GetReciepent(message, MapiRecipientType.MAPI_CC)))
                    {
                        header += "<b>Cc:</b> " + WebUtility.HtmlEncode(GetReciepent(message, MapiRecipientType.MAPI_CC)) + "<br>" + Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(GetReciepent(message, MapiRecipientType.MAPI_BCC)))
                    {
                        header += "<b>Bcc:</b> " + WebUtility.HtmlEncode(GetReciepent(message, MapiRecipientType.MAPI_BCC)) + "<br>" + Environment.NewLine;
                    }
                    header += "<b>Subject:</b> " + WebUtility.HtmlEncode(message.Subject) + "<br>" + Environment.NewLine;

                    try
                    {
                        if (message.Attachments != null && message.Attachments.Count > 0)
                        {
                            header += "<b>Att:</b> ";
                            foreach (MapiAttachment attachment in message.Attachments)
                            {
                                header += WebUtility.HtmlEncode(attachment.FileName) + "; ";
                                string filename = GetAttachmentPath(attachment.FileName);
                                attachment.Save(filename);

                                // Here the image check uses the attachment's Extension property
                                // rather than the extension of the saved path; a null extension
                                // becomes "" and matches nothing.
                                string ext = (attachment.Extension ?? "").ToLowerInvariant();
                                if (ext == ".jpg" || ext == ".jpeg" || ext == ".jfif" || ext == ".pjpeg" || ext == ".pjp" || ext == ".png" || ext == ".webp" || ext == ".gif" || ext == ".avif" || ext == ".apng" || ext == ".tiff" || ext == ".tif" || ext == ".bmp" || ext == ".heif" || ext == ".heic" || ext == ".raw" || ext == ".cr2" || ext == ".nef" || ext == ".orf")
                                {
                                    imgs += "<img src=\"" + WebUtility.HtmlEncode(filename) + "\" />";
                                }
                            }
                            header += "<br>" + Environment.NewLine;
                        }
                    }
                    catch { }
                }
                catch { }
                header += "</p><br>" + Environment.NewLine;

                try
                {
                    try
                    {
                        message.Save(tempfile, SaveOptions.CreateSaveOptions(Aspose.Email.MailMessageSaveType.HtmlFormat));
                        if (File.Exists(tempfile))
                        {
                            prepend(header, tempfile, imgs);
                        }
                    }
                    catch { throw; }

                    string PDFConverter = get_exe_path();
                    if (File.Exists(PDFConverter))
                    {
                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.FileName = PDFConverter;
                        psi.WorkingDirectory = Environment.SystemDirectory;
                        psi.UseShellExecute = false;
                        psi.CreateNoWindow = true;
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.Arguments = "\"" + EscapeArgument(tempfile) + "\" \"" + EscapeArgument(FileName) + "\"";
                        using (Process exeProcess = Process.Start(psi))
                        {
                            exeProcess.WaitForExit();
                        }
                    }
                    // As in the other overload, only the HTML temp file is removed.
                    File.Delete(tempfile);
                }
                catch (Exception ex) { throw; }
            }
            catch (Exception ex) { throw; }
        }
    }
}
