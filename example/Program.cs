/*
 * Command-line entry: given exactly two arguments, it loads the input with MapiMessage when the
 * extension is .msg in any letter case, otherwise with MailMessage, and PDFCreator writes the PDF
 * to the second path.
 */
using System;
using System.IO;

using Aspose.Email.Mapi;
using Aspose.Email;

namespace miritia
{
    // Example <message.eml|message.msg> <out.pdf>: turns one e-mail into a PDF.
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Example <message.eml|message.msg> <out.pdf>");
                return;
            }
            if (Path.GetExtension(args[0]).ToLowerInvariant() == ".msg")
            {
                new PDFCreator().CreatePDFFromHTMLFile(MapiMessage.Load(args[0]), args[1]);
            }
            else
            {
                new PDFCreator().CreatePDFFromHTMLFile(MailMessage.Load(args[0]), args[1]);
            }
        }
    }
}
