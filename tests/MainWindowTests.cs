using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FahrasApp.Tests
{
    /// <summary>The main window's buttons, on files under the tests' own home.</summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Exactly one form must be closed while the button's click runs. Its text is returned.
        /// </summary>
        private static string Click(string button)
        {
            using (var form = new Mainfrm())
            {
                form.Show();
                return Assert.Single(Forms.Close(() => form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick()));
            }
        }

        [Fact]
        public void UninstallRemovesTheRibbonFileAndTheAddInsModule()
        {
            string normal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft/Templates/Normal.dotm");
            string ribbon = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/AppData/Local/Microsoft/Office/Word.officeUI";
            Directory.CreateDirectory(Path.GetDirectoryName(normal));
            Directory.CreateDirectory(Path.GetDirectoryName(ribbon));
            // The template holds two modules. Only Al_Fahares_Macros_Module may be removed, and
            // Module1 must stay unchanged at the end.
            File.WriteAllText(normal, "\n== vba 1 Al_Fahares_Macros_Module\nSub Fahras()\nEnd Sub\n== vba 1 Module1\nSub Mine()\nEnd Sub\n");
            File.WriteAllText(ribbon, "<mso:customUI />");

            // Only Windows's COM takes Word back after the template is saved: Mono refuses it.
            Assert.Contains("ReleaseComObject", Click("إزالة"));

            // The ribbon file is already gone even though releasing Word failed afterwards.
            Assert.False(File.Exists(ribbon));
            string saved = File.ReadAllText(normal);
            Assert.DoesNotContain("Al_Fahares_Macros_Module", saved);
            Assert.EndsWith("== vba 1 Module1\nSub Mine()\nEnd Sub\n", saved);
        }

        [Fact]
        public void InstallDeletesTheLogBeforeStartingWord()
        {
            string log = Path.Combine(Environment.GetEnvironmentVariable("XDG_DOWNLOAD_DIR"), "alfahares_log.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            // An empty log is enough to show whether install deletes it.
            File.WriteAllText(log, "");

            // Word is started by its CLSID, and the COM stand-in has no Word.
            Assert.Contains("CopyFormsToNormalTemplate", Click("تثبيت"));

            // The log is gone even though starting Word failed, so the deletion comes first.
            Assert.False(File.Exists(log));
        }
    }
}
