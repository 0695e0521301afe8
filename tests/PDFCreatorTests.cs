/*
 * Builds one e-mail with the same sender, recipients, subject, body and two attachments, once as
 * an .eml file and once as a .msg file, and checks that PDFCreator gives both the same page text.
 * The tests read each PDF back with the command-line tools pdftotext and pdfimages, which must be
 * on the PATH. The other tests check recipient-list formatting, that attachments are written under
 * tempPath with no HTML file left behind, and that a tempPath that does not exist throws.
 */
using System;
using System.Diagnostics;
using System.IO;

using Aspose.Email.Mapi;
using Aspose.Email;
using Xunit;

namespace miritia
{
    public class PDFCreatorTests
    {
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAF0lEQVR4nGP4z8BAEiJN9aiGUQ1DSgMAkPn/Afnh+ngAAAAASUVORK5CYII=";
        /// <summary>
        /// The expected Date text is the UTC instant in the machine's local zone, in the current
        /// culture's default format, so the header assertion depends on both.
        /// </summary>
        private static readonly string Date = DateTimeOffset.Parse("2026-11-10T14:30:00Z").LocalDateTime.ToString();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder with a
        /// unique name.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        private string WriteEml()
        {
            string path = Path.Combine(folder, "mail.eml");
            // The subject holds <, > and &, bob has no display name, and the text attachment's
            // content must not reach the page.
            File.WriteAllText(path, "From: \"Carol Sender\" <carol@example.com>\r\nTo: \"Ann Smith\" <ann@example.com>, bob@example.com\r\n" +
                "Cc: \"Dan Copy\" <dan@example.com>\r\nSubject: Figures <Q3> & more\r\nDate: Tue, 10 Nov 2026 14:30:00 +0000\r\n" +
                "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"XX\"\r\n\r\n" +
                "--XX\r\nContent-Type: text/html; charset=utf-8\r\n\r\n<p>Hello Ann, here are the figures.</p>\r\n" +
                "--XX\r\nContent-Type: image/png\r\nContent-Disposition: attachment; filename=\"chart.png\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Png + "\r\n" +
                "--XX\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"notes.txt\"\r\n\r\nsecret notes\r\n--XX--\r\n");
            return path;
        }

        private string WriteMsg()
        {
            string path = Path.Combine(folder, "mail.msg");
            // The attachment files are written to disk first because the MsgKit attachments below
            // are added from paths.
            File.WriteAllBytes(Path.Combine(folder, "chart.png"), Convert.FromBase64String(Png));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "secret notes");
            using (MsgKit.Email email = new MsgKit.Email(new MsgKit.Sender("carol@example.com", "Carol Sender"), "Figures <Q3> & more"))
            {
                // The CC is added before the TO recipients, but the page must still list To first,
                // and bob gets an empty display name. The message has only a plain-text body.
                email.Recipients.AddCc("dan@example.com", "Dan Copy");
                email.Recipients.AddTo("ann@example.com", "Ann Smith");
                email.Recipients.AddBcc("eve@example.com", "Eve Hidden");
                email.Recipients.AddTo("bob@example.com", "");
                email.BodyText = "Hello Ann, here are the figures.";
                email.ReceivedOn = DateTime.Parse("2026-11-10T14:30:00Z").ToUniversalTime();
                email.Attachments.Add(Path.Combine(folder, "chart.png"));
                email.Attachments.Add(Path.Combine(folder, "notes.txt"));
                email.Save(path);
            }
            return path;
        }

        private static string Run(string program, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(program, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process process = Process.Start(psi))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child while the test waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // The page shows the header lines in order, as text, then the body; the PNG is on it, the text attachment is not.
        private static void AssertPage(string pdf, string header)
        {
            // With "-" as the output file, pdftotext writes the text to standard output.
            string text = Run("pdftotext", "\"" + pdf + "\" -");
            Assert.Contains("From: Carol Sender [carol@example.com]\nDate: " + Date + "\nTo: Ann Smith [ann@example.com],bob@example.com\n" +
                header + "Subject: Figures <Q3> & more\nAtt: chart.png; notes.txt;\n\nHello Ann, here are the figures.", text);
            Assert.DoesNotContain("secret notes", text);
            // pdfimages -list prints two heading lines and then one line per image, so 3 lines
            // means exactly one image, the PNG.
            Assert.Equal(3, Run("pdfimages", "-list \"" + pdf + "\"").Trim().Split('\n').Length);
        }

        [Fact]
        public void InternetMailBecomesPdf()
        {
            string pdf = Path.Combine(folder, "mail.pdf");
            new PDFCreator().CreatePDFFromHTMLFile(MailMessage.Load(WriteEml()), pdf);
            AssertPage(pdf, "Cc: Dan Copy [dan@example.com]\n");
            // Pointing tempPath at a folder that was never created must throw. A fresh message is
            // loaded for this call.
            Assert.Throws<DirectoryNotFoundException>(() => new PDFCreator { tempPath = Path.Combine(folder, "missing") }.CreatePDFFromHTMLFile(MailMessage.Load(WriteEml()), pdf));
        }

        [Fact]
        public void OutlookMessageBecomesPdf()
        {
            string pdf = Path.Combine(folder, "mail.pdf");
            new PDFCreator().CreatePDFFromHTMLFile(MapiMessage.Load(WriteMsg()), pdf);
            // The .msg stores a BCC recipient, so its page has a Bcc line. The .eml has no Bcc
            // header, so its page has none.
            AssertPage(pdf, "Cc: Dan Copy [dan@example.com]\nBcc: Eve Hidden [eve@example.com]\n");
            Assert.Throws<DirectoryNotFoundException>(() => new PDFCreator { tempPath = Path.Combine(folder, "missing") }.CreatePDFFromHTMLFile(MapiMessage.Load(WriteMsg()), pdf));
        }

        [Fact]
        public void RecipientListsJoinEachRecipientOfTheType()
        {
            PDFCreator creator = new PDFCreator();
            MailMessage mail = MailMessage.Load(WriteEml());
            MapiMessage msg = MapiMessage.Load(WriteMsg());
            // Entries are joined by a comma with no space. A recipient without a display name, bob
            // here, gives only the bare address.
            Assert.Equal("Ann Smith [ann@example.com],bob@example.com", creator.GetReciepent(mail.To));
            // An empty collection, since the .eml has no Bcc header, gives the empty string.
            Assert.Equal("", creator.GetReciepent(mail.Bcc));
            Assert.Equal("Ann Smith [ann@example.com],bob@example.com", creator.GetReciepent(msg, MapiRecipientType.MAPI_TO));
            // The overload that takes a message selects recipients by type, so only Eve is
            // returned.
            Assert.Equal("Eve Hidden [eve@example.com]", creator.GetReciepent(msg, MapiRecipientType.MAPI_BCC));
        }

        [Fact]
        public void AttachmentsGoToTempPathAndNoHtmlStays()
        {
            string temp = Directory.CreateDirectory(Path.Combine(folder, "temp")).FullName;
            PDFCreator creator = new PDFCreator();
            creator.tempPath = temp;
            creator.CreatePDFFromHTMLFile(MailMessage.Load(WriteEml()), Path.Combine(folder, "mail.pdf"));
            // Each attachment is saved under its own name in tempPath. The PNG bytes must
            // round-trip to the same base64 text.
            Assert.Equal(Png, Convert.ToBase64String(File.ReadAllBytes(Path.Combine(temp, "chart.png"))));
            Assert.Equal("secret notes", File.ReadAllText(Path.Combine(temp, "notes.txt")));
            // The HTML written on the way to the PDF must not be left in tempPath.
            Assert.Empty(Directory.GetFiles(temp, "*.html"));
        }
    }
}
