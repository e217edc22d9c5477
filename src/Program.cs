/*
 * Merges report fragments, stored as .xml files in a per-process temp folder, into one XmlDocument
 * and prints it through the report's XSLT. Each fragment is wrapped with a header taken from the
 * variables argument and appended by Reports.WrapReportData, in sorted file-name order. Each file
 * is deleted once it has been merged, and the folder is deleted once it is empty.
 * Reports.GenerateReport runs last, and receives an XSLT argument list only when parameters were
 * passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using Symenex.Reports;

namespace Symenex.Reports.Print
{
    class Program
    {
        private const string TmpSubdirectoryName = "IQ";  // Always eq IQ
        private const string PartOfReportExtension = ".xml" ;
        /// <summary>
        /// {0} receives the escaped header text and {1} the fragment inserted as read, so the
        /// fragment must be valid XML content for Results.
        /// </summary>
        private const string WrapperDetails = @"<DataResult xmlns= ""http://schemas.datacontract.org/2004/07/Symenex.IQ.Build"" xmlns:i=""http://www.w3.org/2001/XMLSchema-instance""><Header>{0}</Header><Results xmlns:d2p1=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">{1}</Results></DataResult>";

        static void Main(string[] args)
        {
            //Reports.Print <ProcessID> <paper> <ReportCommons> <rptName> <printerName> <Parameters> <Variables>
            string processName = args[0];     //set bu Build Printing Utility                              1
            string paperFormat = args[1];     //passes by Build                                            2
            string rptCommons  = args[2];     //passes by Build                                            3
            string rptName     = args[3];     //passes by Build                                            4
            string printerName = args[4];     //passes by Build                                            5
            string parameters  = args[5];     //passes by Build                                            6
            // For example, "a#1||b#2|" yields two entries, because empty segments are dropped.
            string[] xsltParams = parameters.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            string vars = args[6];  //passess by Build                                                      7
            string[] varEntries = vars.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            var environment = new Dictionary<string, string>();
            foreach (var item in varEntries)
            {
                var entry = item.Split(new[] { "#" }, StringSplitOptions.None);
                // An entry without '#' throws here, before any file is read. Duplicate keys keep
                // the last value, and text after a second '#' is lost.
                environment[entry[0]] = entry[1];
            }

            // This gives a folder of the form <temp>/IQ/<processName>.
            string folderName = Path.Combine(Path.Combine(Path.GetTempPath(), TmpSubdirectoryName), processName);   //set bu Build Printing Utility

            /*print only when directory exist*/
            if (!Directory.Exists(folderName))
                return;

            XmlDocument document = new XmlDocument();

            //take all files from directory and sort them 
            var files = Directory.GetFiles(folderName, "*" +PartOfReportExtension).ToList();
            if (files.Count <= 0)
                return;
            // Sorting the full paths fixes the order in which fragments are appended to the
            // document.
            files.Sort();

            //loop all files and attach them to document
            for (int i = 0; i < files.Count; i++)
            {
                var partOfReportFile = files[i];
                try
                {
                    using (StreamReader sr = File.OpenText(partOfReportFile))
                    {
                        var rptReportName = Path.GetFileNameWithoutExtension(partOfReportFile);
                        if (rptReportName == null)
                            return;
                       // File names must start with the paper format, so paper "A4" and file
                       // "A4Sales.xml" give "Sales". A name shorter than the prefix throws, and
                       // the catch skips that file.
                       string partOfReportName = rptReportName.Substring(paperFormat.Length);
                        string clientResponse = sr.ReadToEnd();
                        // If the name is not a key in environment, this throws, and the file is
                        // skipped without being deleted.
                        Reports.WrapReportData(document, string.Format(WrapperDetails, System.Security.SecurityElement.Escape(environment[partOfReportName]), clientResponse), rptCommons, partOfReportName, Reports.eAssignType.PutAttributeToRoot);
                    }
                    // Deleting only after the using block ensures the reader has released the
                    // file.
                    if (File.Exists(partOfReportFile))
                        File.Delete(partOfReportFile);
                    var dirPath = Path.GetDirectoryName(partOfReportFile);
                    // Any file left in the folder, such as a skipped fragment, keeps the folder in
                    // place.
                    if (!String.IsNullOrEmpty(dirPath) && Directory.Exists(dirPath) && Directory.GetFiles(dirPath, "*.*").Length == 0)
                        Directory.Delete(dirPath);
                }
                catch (Exception) { }
            }

            // For example, rptName "Invoice" gives "Invoice.xslt".
            string xslFile = string.Format("{0}.xslt", rptName);

            if (xsltParams.Length == 0)
            {
                Reports.GenerateReport(rptName, rptCommons, printerName, document, Reports.ResolveFilePathParameter(xslFile));
                return;
            }
            else
            {
                XsltArgumentList argList = new XsltArgumentList();
                foreach (var p in xsltParams)
                {
                    var entry = p.Split(new[] { "#" }, StringSplitOptions.None);
                    var key = entry[0];
                    var value = entry[1];
                    // Values are lower-cased and use an empty namespace URI. A parameter without
                    // '#' throws here, after the fragments have already been deleted.
                    argList.AddParam(key, "", value.ToLower());
                }
                Reports.GenerateReport(rptName, rptCommons, printerName, document, argList, Reports.ResolveFilePathParameter(xslFile));
            }
        }
    }
}
