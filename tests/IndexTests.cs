using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using Xunit;

namespace FahrasApp.Tests
{
    /// <summary>
    /// The indexing jobs, run as the command-line start runs them once the expiry check has
    /// passed, on documents in the Word stand-in's format; colour 255 marks the entries.
    /// </summary>
    public class IndexTests
    {
        private static readonly MethodInfo CreateIndexInDoc = typeof(Helper).Assembly.GetType("FahrasApp.Program")
            .GetMethod("CreateIndexInDoc", BindingFlags.NonPublic | BindingFlags.Static);

        private static Document Index(string file, string letter, string dots = "N")
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "document.txt");
            File.WriteAllText(path, file);
            // The job must finish without opening any message box or form.
            Assert.Empty(Forms.Close(() => CreateIndexInDoc.Invoke(null, new object[] { path, letter, "255", dots, "<<P>>" })));
            return Application.Running.Last().ActiveDocument;
        }

        [Theory]
        [InlineData("N", "þ : ")]
        [InlineData("Y", "\t")]
        public void LetterIndexListsEachEntryWithItsPages(string dots, string separator)
        {
            // Entries left by an earlier run are removed before the text is indexed again.
            var doc = Index("{[}XE \"قديم\" \\f \"B\"{]}{[}XE \"قديم\" \\f \"B\"{]}{255}كتاب{} في الأولى و{255}قلم{}\n{f}ثم {255}كتاب{} في الثانية\n<<P>>\n", "B", dots);

            // Entries are sorted, so قلم comes before كتاب. The {f} starts page 2, so كتاب lists
            // "1, 2". The dots argument picks "þ : " or a tab. The text sits between the index
            // field's separator and end marks.
            Assert.Contains("\u0014قلم" + separator + "1\rكتاب" + separator + "1, 2\r\u0015", doc.Content.Text);
            Assert.DoesNotContain("<<P>>", doc.Content.Text);
            Assert.DoesNotContain("قديم", doc.Content.Text);
            // The two earlier XE fields are gone, and only the index field itself remains.
            Assert.Equal(WdFieldType.wdFieldIndex, Assert.Single(doc.Fields.Cast<Field>()).Type);
        }

        [Fact]
        public void PoetryIndexCopiesTheTablesWhoseFirstCellHasTheColour()
        {
            var doc = Index("عادي{a}ليس شعرا{a}\nفاصل{f}\n{255}بيت أول{a}{}شطر ثان{a}\n<<P>>\n", "A");

            string text = doc.Content.Text;
            // The coloured table is copied under its page, "ص 2". The uncoloured table's text
            // appears only once.
            Assert.Contains("\rص 2\rبيت أول\aشطر ثان\a\r", text);
            Assert.Single(Regex.Matches(text, "ليس شعرا"));
            Assert.DoesNotContain("<<P>>", text);
        }

        [Fact]
        public void VersesIndexTabulatesTheReferencedVersesWithTheirPages()
        {
            // The installer's part: InstallPath names the folder whose Files\ holds the database.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Fahras").SetValue("InstallPath", AppDomain.CurrentDomain.BaseDirectory + "/");
            string downloads = Environment.GetEnvironmentVariable("XDG_DOWNLOAD_DIR");
            Directory.CreateDirectory(downloads);
            // The deletion makes each run start without this file.
            File.Delete(Path.Combine(downloads, "fahras_M.tmp"));

            // Two {f} put the second البقرة reference on page 3. Its other spelling and Arabic
            // comma still merge into one row with pages "1، 3".
            var doc = Index("{255}[البقرة, 255]{} ثم {255}[الفاتحة, 1-2]{} و{255}[الكهف, عشرة]{}\n{f}{f}{255}[سورة البقرة، 255]{}\n<<P>>\n", "C");

            var rows = doc.Tables.Cast<Table>().Last().Range.Text.Split('\r');
            // Header, two الفاتحة rows from the 1-2 range, one البقرة row, and the empty piece
            // after the last '\r'. الكهف with a verse in words adds no row.
            Assert.Equal(5, rows.Length);
            Assert.Equal("رقم السورة\aاسم السورة\aرقم الآية\aنص الآية\aالصحائف\a", rows[0]);
            Assert.Equal("1\aالفاتحة\a1\aبِسۡمِ ٱللَّهِ ٱلرَّحۡمَٰنِ ٱلرَّحِيمِ\a1\a", rows[1]);
            Assert.Equal("1\aالفاتحة\a2\aٱلۡحَمۡدُ لِلَّهِ رَبِّ ٱلۡعَٰلَمِينَ\a1\a", rows[2]);
            Assert.Matches("^2\aالبقرة\a255\aٱللَّهُ لَآ إِلَٰهَ [^\a]+\a1، 3\a$", rows[3]);
        }

        [Fact]
        public void FootnoteRebuildKeepsEachFootnoteInPlaceRightToLeft()
        {
            string main = "نص أول{n} ونص{n}\n{f}نص ثان{n}\n";
            var doc = Index(main + "== footnote\nحاشية 1\n== footnote\nحاشية 2\n== footnote\nحاشية 3\n", "Z");

            string saved = File.ReadAllText(doc.FullName);
            // Each footnote text gets {r}, and a separator section follows the footnotes.
            Assert.StartsWith(main + "== footnote\n{r}حاشية 1\n== footnote\n{r}حاشية 2\n== footnote\n{r}حاشية 3\n== separator\n{r}\n", saved);
            Assert.Contains(" NumberingRule=wdRestartPage ", saved);
        }
    }
}
