/*
 * Builds an XML report from named parts, turns it into plain text with an XSLT stylesheet, and
 * prints that text line by line. WrapReportData is called once per part on one shared XmlDocument:
 * the first call creates the root and every call appends a part. GenerateReport then transforms
 * the whole document and spreads the lines over as many pages as needed.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Symenex.Reports
{
    public static class Reports
    {
        public enum eAssignType
        {
            PutAttributeToRoot
        }

        public static void WrapReportData(XmlDocument document, string data, string rptCommons, string partName, eAssignType assignType)
        {
            // The root is made only while the document is empty, so rptCommons is ignored on every
            // later call.
            if (document.DocumentElement == null)
                document.AppendChild(document.CreateElement(rptCommons));

            var part = new XmlDocument();
            part.LoadXml(data);
            // A node from another XmlDocument cannot be appended directly, so it is deep-imported
            // with all its children.
            var node = (XmlElement)document.ImportNode(part.DocumentElement, true);
            if (assignType == eAssignType.PutAttributeToRoot)
                node.SetAttribute("name", partName);
            document.DocumentElement.AppendChild(node);
        }

        public static string ResolveFilePathParameter(string path)
        {
            // A relative path is resolved against the application base directory, not the working
            // directory.
            return Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        public static void GenerateReport(string rptName, string rptCommons, string printerName, XmlDocument document, string xslFile)
        {
            GenerateReport(rptName, rptCommons, printerName, document, null, xslFile);
        }

        public static void GenerateReport(string rptName, string rptCommons, string printerName, XmlDocument document, XsltArgumentList argList, string xslFile)
        {
            var xslt = new XslCompiledTransform();
            xslt.Load(xslFile);
            var output = new StringWriter();
            xslt.Transform(document, argList, output);
            // Trailing line breaks are trimmed so no blank last line is printed; both CRLF and LF
            // split, so "a\r\nb\r\n" gives ["a","b"].
            var lines = output.ToString().TrimEnd('\r', '\n').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            using (var font = new Font(FontFamily.GenericMonospace, 10))
            using (var printDocument = new PrintDocument())
            {
                printDocument.DocumentName = rptName;
                printDocument.PrinterSettings.PrinterName = printerName;
                // Captured by the handler, this index survives between pages, so each page resumes
                // where the last one stopped.
                var next = 0;
                printDocument.PrintPage += (sender, e) =>
                {
                    // Lines go one under the other until the page is full.
                    float y = e.MarginBounds.Top;
                    var height = font.GetHeight(e.Graphics);
                    // A line is drawn only if its whole height fits: with margins 100 to 1000 and
                    // height 15, the last line starts at 985 and a page holds 60 lines.
                    while (next < lines.Length && y + height <= e.MarginBounds.Bottom)
                    {
                        e.Graphics.DrawString(lines[next++], font, Brushes.Black, e.MarginBounds.Left, y);
                        y += height;
                    }
                    // Setting this to true raises PrintPage again for the next page.
                    e.HasMorePages = next < lines.Length;
                };
                printDocument.Print();
            }
        }
    }
}
