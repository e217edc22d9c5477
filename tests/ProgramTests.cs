/*
 * End-to-end and unit tests for the report printer. RunMain writes each part to a fresh temp
 * folder and invokes the assembly entry point with that folder's id. WaitForPrintout then polls
 * the PDF output folder until a job containing a known marker appears. Separate tests cover
 * printing every part in order, skipping a part that has no matching variable, and how
 * WrapReportData names the root and its parts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;

namespace Symenex.Reports.Print.Tests
{
    public class ProgramTests
    {
        private static string RunMain(string parameters, string vars, params string[] parts)
        {
            // The random id names the folder and is also substituted into {0} in parameters, so
            // each run's printout can be told apart.
            var id = Guid.NewGuid().ToString("N");
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "IQ", id)).FullName;
            // parts alternates name and XML content, so parts[i] names the file and parts[i + 1]
            // holds its text.
            for (var i = 0; i < parts.Length; i += 2)
                File.WriteAllText(Path.Combine(folder, "A4" + parts[i] + ".xml"), parts[i + 1]);
            typeof(Reports).Assembly.EntryPoint.Invoke(null, new object[] { new[] { id, "A4", "Report", "Report", "Office", string.Format(parameters, id), vars } });
            return folder;
        }

        // The text of the PDF that cups-pdf writes for the job, found by its content.
        private static string WaitForPrintout(string marker)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // The sleep sits in the loop increment, so all 60 passes wait 500 ms each, about 30
            // seconds before the timeout is thrown.
            for (var i = 0; i < 60; i++, Thread.Sleep(500))
            {
                foreach (var pdf in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf") : new string[0])
                {
                    var start = new ProcessStartInfo("pdftotext", pdf + " -") { RedirectStandardOutput = true, UseShellExecute = false };
                    var text = Process.Start(start).StandardOutput.ReadToEnd();
                    if (text.Contains(marker))
                        return text;
                }
            }
            throw new TimeoutException(marker);
        }

        [Fact]
        public void PrintsAllPartsAndRemovesTheFolder()
        {
            var folder = RunMain("title#INVOICE {0}|empty#", "Lines#Items|Totals#Money|Blank#", "Lines", "<d2p1:string>Widget</d2p1:string><d2p1:string>Gadget</d2p1:string>", "Totals", "<d2p1:string>Sum</d2p1:string>");

            // The entry point is expected to delete the folder once every part has been printed.
            Assert.False(Directory.Exists(folder));
            var text = WaitForPrintout("invoice " + Path.GetFileName(folder));
            // Each expected string must be found (no -1), and the indices must already be
            // ascending, so the parts print in this order.
            var order = new[] { "Lines: Items", "Widget", "Gadget", "Totals: Money", "Sum" }.Select(s => text.IndexOf(s)).ToList();
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(i => i), order);
        }

        [Fact]
        public void SkipsAPartWithoutVariable()
        {
            var folder = RunMain("", "Lines#Items", "Lines", "<d2p1:string>Widget</d2p1:string>", "Unknown", "<d2p1:string>Lost</d2p1:string>");

            // The part with no matching variable should be left on disk while the matched one is
            // consumed, so the test deletes the folder itself.
            Assert.Equal(new[] { Path.Combine(folder, "A4Unknown.xml") }, Directory.GetFiles(folder));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WrapReportDataNamesRootAndParts()
        {
            var document = new XmlDocument();
            foreach (var part in new[] { "Lines", "Totals" })
                Reports.WrapReportData(document, "<DataResult/>", "Commons", part, Reports.eAssignType.PutAttributeToRoot);

            Assert.Equal("Commons", document.DocumentElement.Name);
            // Both parts become children of the single root, keeping the order of the calls.
            Assert.Equal(new[] { "Lines", "Totals" }, document.DocumentElement.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("name")));
        }
    }
}
