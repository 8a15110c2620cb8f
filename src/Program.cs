/*
 * Serves as the program's entry point. With no arguments it shows the main window, relaunching
 * itself through UAC first if the process is not elevated. With arguments it checks
 * Helper.AppExpired and then drives Word through COM to edit one document before exiting.
 * CreateIndexInDoc opens the file and picks a routine by the letter argument: XE and INDEX fields
 * over text of one colour, a page-tagged copy of coloured tables, a verse table built through a
 * table written with Helper.ExecSQL, or rebuilt footnotes. Most Word calls go through small
 * wrappers that retry every second on any exception, with no limit. Several steps pass data
 * through the clipboard and the live Word selection, so their order matters.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;

namespace FahrasApp
{
    static class Program
    {
        /// <summary>
        /// Windows Forms and the Word COM objects both run on this thread, which STAThread makes a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Arguments mean a batch call: args[0] is the document path, args[1] the index
                // letter, args[2] the colour number, args[3] the dots flag and args[4] the
                // placeholder text. Fewer than five arguments throws IndexOutOfRangeException,
                // which the outer catch shows in a message box.
                if (args.Length != 0)
                {
                    // The returned code picks the path: "EX" runs the Expired form, "ER" runs the
                    // NoWifi form, and any other value runs the indexing. Only that last path
                    // reaches the explicit exit.
                    string i = Helper.AppExpired();
                    if (i.Equals("EX"))
                        Application.Run(new Expired());
                    else if (i.Equals("ER"))
                        Application.Run(new NoWifi());
                    else
                    {
                        CreateIndexInDoc(args[0], args[1], args[2], args[3], args[4]);
                        // Exit ends this process right after indexing. Nothing here quits the Word
                        // instance, so Word stays open and visible with the edited document.
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // Check if running as administrator
                    if (!IsAdministrator())
                    {
                        // The relaunched copy gets no arguments, so it comes back to this branch
                        // and, once elevated, opens Mainfrm.
                        RelaunchAsAdministrator();
                        return; // Exit current instance
                    }
                    Application.Run(new Mainfrm());
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled lower down, such as a bad argument count, ends here
                // and is shown as full exception text.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Checks if the current process is running with administrator privileges
        /// </summary>
        private static bool IsAdministrator()
        {
            // Under UAC, a non-elevated process of an administrator account gets false here, and
            // that triggers the relaunch.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Restarts the application with administrator privileges
        /// </summary>
        private static void RelaunchAsAdministrator()
        {
            // The "runas" verb only takes effect through the shell, which is why UseShellExecute
            // is true.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Application.ExecutablePath,
                Verb = "runas", // This triggers the UAC prompt
                UseShellExecute = true
            };

            try
            {
                // If the user declines the UAC prompt, Process.Start throws and the message box
                // shows it. The current instance still returns from Main without opening any form.
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Turns a matched text into an index key. Punctuation first becomes spaces, so "a,b"
        /// becomes "a b" and not "ab". Spaces are then trimmed and runs of spaces shrink to one,
        /// nine characters given by code point are removed, and some Arabic letter forms are
        /// unified. On an exception it shows the error and returns the text as processed so far.
        /// </summary>
        private static string RemoveSpecialChar(string txt)
        {
            try
            {
                txt = txt.Replace("!", " ");
                txt = txt.Replace("?", " ");
                txt = txt.Replace(".", " ");
                txt = txt.Replace(",", " ");
                txt = txt.Replace(",", " ");
                txt = txt.Replace("&", " ");
                txt = txt.Replace(";", " ");
                txt = txt.Replace("-", " ");
                txt = txt.Replace("'", " ");
                txt = txt.Replace("]", " ");
                txt = txt.Replace("[", " ");
                txt = txt.Replace("/", " ");
                txt = txt.Replace("\\", " ");
                txt = txt.Replace("=", " ");
                txt = txt.Replace(")", " ");
                txt = txt.Replace("(", " ");
                txt = txt.Replace("]", " ");
                txt = txt.Replace("[", " ");
                txt = txt.Replace("\"", " ");

                txt = txt.Trim();
                // One pass of Replace can leave doubles in longer runs, for example four spaces
                // become two, so it loops until none remain.
                while (txt.Contains("  "))
                    txt = txt.Replace("  ", " ");
                txt = txt.Trim();

                txt = txt.Replace(char.ConvertFromUtf32(248), "");
                txt = txt.Replace(char.ConvertFromUtf32(246), "");
                txt = txt.Replace(char.ConvertFromUtf32(243), "");
                txt = txt.Replace(char.ConvertFromUtf32(245), "");
                txt = txt.Replace(char.ConvertFromUtf32(240), "");
                txt = txt.Replace(char.ConvertFromUtf32(242), "");
                txt = txt.Replace(char.ConvertFromUtf32(241), "");
                txt = txt.Replace(char.ConvertFromUtf32(250), "");
                txt = txt.Replace(char.ConvertFromUtf32(220), "");

                // Alef forms carrying a hamza become a plain alef and ة becomes ه, so spelling
                // variants give one key. The "سوره " removal runs after the ة step, so "سورة
                // البقرة" first becomes "سوره البقره" and then "البقره".
                txt = txt.Replace("أ", "ا");
                txt = txt.Replace("إ", "ا");
                txt = txt.Replace("ة", "ه");
                txt = txt.Replace("ءال", "آل");
                txt = txt.Replace("سوره ", "");

                return txt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return txt;
            }
        }

        /// <summary>
        /// This wrapper and the small ones below retry the same Word call every second until it
        /// stops throwing. There is no limit, so a call that keeps failing blocks its caller
        /// indefinitely.
        /// </summary>
        private static Range GetDocContent(Document Doc)
        {
            while (true)
            {
                try
                {
                    return Doc.Content;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        private static Microsoft.Office.Interop.Word.Fields GetDocFields(Document Doc)
        {
            while (true)
            {
                try
                {
                    return Doc.Fields;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        private static Tables GetDocTables(Document Doc)
        {
            while (true)
            {
                try
                {
                    return Doc.Tables;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Spans the whole main text from position 0 to Content.End, rebuilt on each retry.
        /// </summary>
        private static Range GetFullRange(Document Doc)
        {
            while (true)
            {
                try
                {
                    return Doc.Range(0, Doc.Content.End);
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Selects the reference mark of footnote i (1-based), copies the footnote text to the
        /// clipboard, then deletes the footnote. The selection stays where the reference was, and
        /// the clipboard keeps the text for SelPaste. The returned object is already deleted.
        /// </summary>
        private static Footnote Del1FootNote(Document Doc, int i)
        {
            while (true)
            {
                try
                {
                    Footnote fs = Doc.Footnotes[i];
                    fs.Reference.Select();
                    fs.Range.Copy();
                    fs.Delete();
                    return fs;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// RebuildHashia reads this afresh on every loop pass, so the loop bound follows the live
        /// count.
        /// </summary>
        private static int GetFootnotesCount(Document Doc)
        {
            while (true)
            {
                try
                {
                    return Doc.Footnotes.Count;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Sets numbering to continuous, starting at 1 in Arabic digits, then adds an empty
        /// footnote on the current selection range. RebuildHashia pastes the old text wherever this
        /// and ApplyRTL leave the selection.
        /// </summary>
        private static void AddFootNote(Selection selection)
        {
            while (true)
            {
                try
                {
                    selection.FootnoteOptions.Location = WdFootnoteLocation.wdBottomOfPage;
                    selection.FootnoteOptions.NumberingRule = WdNumberingRule.wdRestartContinuous;
                    selection.FootnoteOptions.StartingNumber = 1;
                    selection.FootnoteOptions.NumberStyle = WdNoteNumberStyle.wdNoteNumberStyleArabic;
                    selection.FootnoteOptions.LayoutColumns = 0;
                    selection.Footnotes.Add(selection.Range, "");
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Makes the paragraph at the selection right-to-left, then moves the insertion point to
        /// the end of the line.
        /// </summary>
        private static void ApplyRTL(Selection selection)
        {
            while (true)
            {
                try
                {
                    selection.RtlPara();
                    selection.EndKey(WdUnits.wdLine);
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Callers fetch the selection again after steps that move it, rather than keep an older
        /// reference.
        /// </summary>
        private static Selection GetSelection(Microsoft.Office.Interop.Word.Application wordApp)
        {
            while (true)
            {
                try
                {
                    return wordApp.Selection;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Extends the selection one word to the left instead of moving it, so the next footnote is
        /// added on a range that spans that word.
        /// </summary>
        private static void Move1WordLeft(Selection selection)
        {
            while (true)
            {
                try
                {
                    selection.MoveLeft(WdUnits.wdWord, 1, true);
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        private static void SelPaste(Selection selection)
        {
            while (true)
            {
                try
                {
                    selection.Paste();
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Searches from the top of the document and leaves the placeholder text selected. If the
        /// placeholder is not found, it selects from one position before the end of the content
        /// instead, so callers that delete the selection and insert there work near the end of the
        /// document.
        /// </summary>
        private static void GoToPlaceHolder(Microsoft.Office.Interop.Word.Application wordApp, Document Doc, String PlaceHolder)
        {
            while (true)
            {
                try
                {
                    Microsoft.Office.Interop.Word.Selection selection = wordApp.Selection;
                    selection.HomeKey(WdUnits.wdStory);
                    if (!selection.Find.Execute(PlaceHolder))
                        Doc.Range(Doc.Content.End - 1).Select();
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Builds a field code of the form INDEX \f "letter" \r \e "separator". \f takes only XE
        /// entries with the same \f letter, \r runs subentries onto one line, and \e sets the text
        /// between an entry and its page numbers. Code point 34 supplies the quote marks.
        /// </summary>
        private static void AddTableToDoc(Microsoft.Office.Interop.Word.Application wordApp, string Letter, string Separator)
        {
            while (true)
            {
                try
                {
                    wordApp.Selection.Fields.Add(wordApp.Selection.Range, WdFieldType.wdFieldEmpty,
                    "INDEX \\f " + Char.ConvertFromUtf32(34) + Letter + Char.ConvertFromUtf32(34) +
                    " \\r \\e " + Char.ConvertFromUtf32(34) + Separator + Char.ConvertFromUtf32(34), true);
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Appends text at the very end of the document content, whatever the selection is.
        /// </summary>
        private static void InsertTextAfter(Document Doc, string Txt)
        {
            while (true)
            {
                try
                {
                    Doc.Content.InsertAfter(Txt);
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Adds a paragraph at the end of the document content.
        /// </summary>
        private static void AddNewParagraph(Document Doc)
        {
            while (true)
            {
                try
                {
                    Doc.Content.Paragraphs.Add();
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Pastes the clipboard over the last paragraph, which AddNewParagraph has just created.
        /// </summary>
        private static void PasteLastParagraph(Document Doc)
        {
            while (true)
            {
                try
                {
                    Doc.Content.Paragraphs.Last.Range.Paste();
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Each MoveRight by one cell runs before its typing, so the first one leaves the cell
        /// filled last. From the last cell of a table Word adds a new row, so each call appends one
        /// row of five cells in header order. An error is shown and can leave the row partly
        /// filled.
        /// </summary>
        private static void Add1RowToWordTable(Microsoft.Office.Interop.Word.Application wordApp, Document Doc, int PrevSuraId,
            string PrevSuraText, int PrevAyaId, string PrevAyaText, string Cumulative)
        {
            try
            {
                Selection selection = GetSelection(wordApp);
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText(PrevSuraId.ToString());
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText(PrevSuraText);
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText(PrevAyaId.ToString());
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText(PrevAyaText);
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText(Cumulative.Trim());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// For a plain letter the order is: old XE entries are removed, a new XE field goes in
        /// front of every run in the chosen colour, an INDEX field replaces the placeholder and
        /// picks up those entries, and the XE fields are then removed again. The letters "A", "C"
        /// and "Z" hand over to the other routines before any of that.
        /// </summary>
        private static void CreateIndexInDoc(string DocPath, string Letter, string ColorNum, string Dots, String PlaceHolder)
        {
            try
            {
                Microsoft.Office.Interop.Word.Application wordApp = new
                    Microsoft.Office.Interop.Word.Application();

                // Alerts are off and the window is hidden while the file opens. The window is
                // shown afterwards, so the later Selection steps act on a visible document window.
                wordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                wordApp.Visible = false;

                Document Doc = wordApp.Documents.Open(DocPath);
                wordApp.Visible = true;

                // Print layout is switched on before any page number is read by the routines
                // below.
                if (wordApp.ActiveWindow.View.Type != WdViewType.wdPrintView)
                    wordApp.ActiveWindow.View.Type = WdViewType.wdPrintView;

                if (Letter.Equals("A"))
                {
                    InsertPoetIndex(wordApp, Doc, ColorNum, PlaceHolder);
                    return;
                }
                else if (Letter.Equals("C"))
                {
                    InsertAyatIndex(wordApp, Doc, ColorNum, PlaceHolder);
                    return;
                }
                else if (Letter.Equals("Z"))
                {
                    RebuildHashia(wordApp, Doc);
                    return;
                }

                Range SearchRange = GetDocContent(Doc);
                Microsoft.Office.Interop.Word.Fields Fields = GetDocFields(Doc);

                // Removes index entries left by an earlier run, so repeated runs do not duplicate
                // them. It walks backwards, as a deletion moves the later fields down in the live
                // collection.
                for (int i = Fields.Count; i >= 1; i--)
                {
                    Microsoft.Office.Interop.Word.Field Fld = Fields[i];
                    if ((Fld.Type == WdFieldType.wdFieldIndexEntry) && Fld.Code.Text.Contains("XE ") && Fld.Code.Text.Contains("\\f"))
                        Fld.Delete();
                }

                // Each successful Execute redefines SearchRange as the match. The loop collapses
                // it to its end so the search continues from there.
                Find findObject = SearchRange.Find;

                // ColorNum reaches Word as given. For example, "255" is wdColorRed.
                Int32 rgbInt = int.Parse(ColorNum);

                // An empty search text with Format true and a font colour matches each run of text
                // in that colour. Wrap stop ends the loop at the end of the document instead of
                // restarting at the top.
                findObject.ClearFormatting();
                findObject.Font.Color = (WdColor)rgbInt;
                findObject.Text = "";

                findObject.Replacement.Text = "";
                findObject.Forward = true;
                findObject.Wrap = WdFindWrap.wdFindStop;
                findObject.Format = true;

                while (findObject.Execute(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value))
                {
                    // The matched range is selected and its text normalised. MoveLeft with default
                    // arguments then collapses the selection to its start, so the XE field goes
                    // just before the coloured text. Example: a run "سورة البقرة." with Letter "K"
                    // gives the code XE "البقره" \f "K".
                    Selection selection = GetSelection(wordApp);
                    SearchRange.Select();
                    string sMatchedText = RemoveSpecialChar(SearchRange.Text);
                    selection.MoveLeft(Missing.Value, Missing.Value, Missing.Value);
                    String XE = "XE " + Char.ConvertFromUtf32(34) + sMatchedText + Char.ConvertFromUtf32(34) +
                        " \\f " + Char.ConvertFromUtf32(34) + Letter + Char.ConvertFromUtf32(34);
                    // The field code text is passed whole, so Word takes the field type from its
                    // "XE" keyword even though wdFieldEmpty is given.
                    selection.Fields.Add(selection.Range, WdFieldType.wdFieldEmpty, XE, false);
                    // Collapsing to the end continues the search after this match, so the same run
                    // is not found again.
                    SearchRange.Collapse(WdCollapseDirection.wdCollapseEnd);
                }

                // The placeholder text is deleted, and the INDEX field goes where it stood.
                GoToPlaceHolder(wordApp, Doc, PlaceHolder);
                wordApp.Selection.Delete(Missing.Value, Missing.Value);

                // Dots "Y" makes the separator a tab (code point 9). Any other value keeps the
                // text separator above.
                String Separator = "þ : ";
                if (Dots.Equals("Y"))
                    Separator = Char.ConvertFromUtf32(9);

                AddTableToDoc(wordApp, Letter, Separator);
                // Fields[Count] is the last field in document order. It is the new INDEX field
                // only when no field follows the placeholder.
                SelectLastAddedField(wordApp, Doc);

                // The same backward walk as before removes the XE entries just added, now that the
                // INDEX field is in place.
                for (int i = Fields.Count; i >= 1; i--)
                {
                    Microsoft.Office.Interop.Word.Field Fld = Fields[i];
                    if ((Fld.Type == WdFieldType.wdFieldIndexEntry) && Fld.Code.Text.Contains("XE ") && Fld.Code.Text.Contains("\\f"))
                        Fld.Delete();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Makes the paragraph holding the last field right-to-left and sets its text to black.
        /// </summary>
        private static void SelectLastAddedField(Microsoft.Office.Interop.Word.Application wordApp, Document Doc)
        {
            while (true)
            {
                try
                {
                    Doc.Fields[Doc.Fields.Count].Select();
                    wordApp.Selection.RtlPara();
                    wordApp.Selection.Font.Color = WdColor.wdColorBlack;
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Collects each table whose top-left cell is in the given colour into a scratch document.
        /// Each table is preceded by "ص" and the page number where it ends. The whole collection is
        /// then pasted over the placeholder, and the scratch document is closed without saving.
        /// </summary>
        private static void InsertPoetIndex(Microsoft.Office.Interop.Word.Application wordApp, Document sourceDoc, string ColorNum, string PlaceHolder)
        {
            try
            {
                var selection = GetSelection(wordApp);
                selection.HomeKey(WdUnits.wdStory, WdMovementType.wdMove);

                Int32 rgbInt = int.Parse(ColorNum);

                var newDoc = wordApp.Documents.Add();
                var tables = GetDocTables(sourceDoc);

                foreach (Microsoft.Office.Interop.Word.Table table in tables)
                {
                    var cell = table.Cell(1, 1).Range;
                    // Moving End back by one leaves out the end-of-cell mark, so the colour is
                    // read from the cell text only.
                    cell.End = cell.End - 1;

                    // A range with mixed colours does not report any single colour, so only a cell
                    // whose text is wholly in this colour matches.
                    if ((int)cell.Font.Color == rgbInt)
                    {
                        // The table is copied before the page text is written. InsertTextAfter and
                        // AddNewParagraph do not use the clipboard, so PasteLastParagraph still
                        // pastes this table.
                        table.Range.Copy();
                        table.Select();
                        selection = GetSelection(wordApp);
                        // This is the page of the end of the selected table, so a table that spans
                        // two pages gets the later page.
                        int pageNum = selection.get_Information(WdInformation.wdActiveEndPageNumber);
                        InsertTextAfter(newDoc, "ص " + pageNum.ToString());
                        AddNewParagraph(newDoc);
                        PasteLastParagraph(newDoc);
                        AddNewParagraph(newDoc);
                        selection.EndKey(WdUnits.wdStory);
                    }
                }

                // The collected content goes to the clipboard and then over the placeholder, after
                // a new paragraph so it starts on its own line.
                newDoc.Content.Copy();
                GoToPlaceHolder(wordApp, sourceDoc, PlaceHolder);
                wordApp.Selection.Delete(Missing.Value, Missing.Value);
                wordApp.Selection.Paragraphs.Add();
                wordApp.Selection.Paste();
                newDoc.Close(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Builds a verse table at the placeholder. Coloured runs holding "[name, verses]" become
        /// rows of tmp with their page. Rows read back from B_Sorted are then merged so each sura
        /// and verse pair gets one table row listing all its pages.
        /// </summary>
        private static void InsertAyatIndex(Microsoft.Office.Interop.Word.Application wordApp, Document Doc, string ColorNum, string PlaceHolder)
        {
            try
            {
                // tmp is dropped and created again on each run, so entries from an earlier
                // document do not carry over.
                Helper.ExecSQL("drop table tmp");
                Helper.ExecSQL("create table tmp(sura text(30), aya1 int, aya2 int, pag int)");

                Int32 rgbInt = int.Parse(ColorNum);

                Selection selection = GetSelection(wordApp);
                selection.HomeKey(WdUnits.wdStory);

                Range SearchRange = GetDocContent(Doc);

                SearchRange.Find.ClearFormatting();
                SearchRange.Find.Font.Color = (WdColor)rgbInt;
                SearchRange.Find.Text = "";

                SearchRange.Find.Replacement.Text = "";
                SearchRange.Find.Forward = true;
                SearchRange.Find.Wrap = WdFindWrap.wdFindStop;
                SearchRange.Find.Format = true;

                while (SearchRange.Find.Execute(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value))
                {
                    SearchRange.Select();
                    selection = GetSelection(wordApp);
                    string sMatchedText = selection.Text;

                    // Example: "[البقرة, 255]" has its comma turned into an Arabic comma and loses
                    // "]". Splitting on "[" and then on "،" gives the sura "البقره" after
                    // RemoveSpecialChar and the verses " 255". A bracketed text with no comma
                    // gives one part, so m[1] throws and the outer catch ends the whole routine.
                    if (sMatchedText.Contains("[") && sMatchedText.Contains("]"))
                    {
                        sMatchedText = sMatchedText.Replace(",", "،");
                        string[] m;
                        m = sMatchedText.Replace("]", "").Split('[');
                        m = m[1].Split('،');
                        string Sura = RemoveSpecialChar(m[0]);
                        string Ayat = m[1];
                        string Aya1;
                        string Aya2;
                        // "3-7" gives verses 3 and 7, and a single number gives the same value for
                        // both. Surrounding spaces pass int.TryParse, and an entry whose parts are
                        // not integers adds no row.
                        if (Ayat.Contains("-"))
                        {
                            m = Ayat.Trim().Split('-');
                            Aya1 = m[0];
                            Aya2 = m[1];
                        }
                        else
                        {
                            Aya1 = Ayat;
                            Aya2 = Ayat;
                        }
                        int tmpPageNum = selection.get_Information(WdInformation.wdActiveEndPageNumber);
                        int aya1Num, aya2Num;
                        if (int.TryParse(Aya1, out aya1Num) && int.TryParse(Aya2, out aya2Num))
                            Helper.ExecSQL("insert into tmp(sura, aya1, aya2, pag) values ('" + Sura.Replace("'", "''") + "', " + aya1Num.ToString() + ", " + aya2Num.ToString() + ", " + tmpPageNum.ToString() + ")");
                    }
                    // Collapsing to the end continues the search after this match.
                    SearchRange.Collapse(WdCollapseDirection.wdCollapseEnd);
                }

                GoToPlaceHolder(wordApp, Doc, PlaceHolder);
                wordApp.Selection.Delete(Missing.Value, Missing.Value);

                selection = GetSelection(wordApp);
                // A one-row, five-column table is placed where the placeholder was. Four columns
                // get set widths and the fifth keeps its default.
                Microsoft.Office.Interop.Word.Table headerTable = Doc.Tables.Add(selection.Range, 1, 5,
                    WdDefaultTableBehavior.wdWord9TableBehavior, WdAutoFitBehavior.wdAutoFitFixed);
                headerTable.Columns[1].PreferredWidth = wordApp.InchesToPoints(0.5f);
                headerTable.Columns[2].PreferredWidth = wordApp.InchesToPoints(1.0f);
                headerTable.Columns[3].PreferredWidth = wordApp.InchesToPoints(0.5f);
                headerTable.Columns[4].PreferredWidth = wordApp.InchesToPoints(3.0f);

                // Header text goes into the five cells in the same order as Add1RowToWordTable
                // fills its values. The selection ends in the last header cell, which the first
                // data row's MoveRight leaves.
                selection = GetSelection(wordApp);
                selection.TypeText("رقم السورة");
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText("اسم السورة");
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText("رقم الآية");
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText("نص الآية");
                selection.MoveRight(WdUnits.wdCell, 1);
                selection.TypeText("الصحائف");

                // Consecutive rows with the same SuraID and AyaNum merge into one table row.
                // Example: rows (2, 255, page 5), (2, 255, page 9), (3, 1, page 12) give "5، 9"
                // for 2:255, which is written when (3, 1) arrives. The (3, 1) row is written after
                // the loop. The Prev > 0 tests keep the empty starting state from being written.
                // Only adjacent rows merge, so grouping depends on the order B_Sorted returns.
                int PrevSuraId = 0;
                int PrevAyaId = 0;
                String PrevSuraText = "";
                String PrevAyaText = "";
                String Cumulative = "";
                String Comma = "";
                var dr = Helper.GetReader("SELECT * FROM B_Sorted");

                while (dr.Read())
                {
                    int CurrSuraId = int.Parse(dr["SuraID"].ToString());
                    int CurrAyaId = int.Parse(dr["AyaNum"].ToString());

                    if ((PrevSuraId == CurrSuraId) && (PrevAyaId == CurrAyaId))
                    {
                        Cumulative = Cumulative + Comma + dr["Pag"].ToString();
                        continue;
                    }
                    else
                    {
                        if (PrevSuraId > 0 && PrevAyaId > 0)
                            Add1RowToWordTable(wordApp, Doc, PrevSuraId, PrevSuraText, PrevAyaId, PrevAyaText, Cumulative);

                        PrevSuraId = CurrSuraId;
                        PrevAyaId = CurrAyaId;
                        PrevSuraText = dr["SuraName"].ToString();
                        PrevAyaText = dr["AyaText"].ToString();
                        Cumulative = dr["Pag"].ToString();
                        Comma = "، ";
                    }
                }

                // Writes the group still held when the reader runs out. With no rows at all, only
                // the header row remains.
                if (PrevSuraId > 0 && PrevAyaId > 0)
                    Add1RowToWordTable(wordApp, Doc, PrevSuraId, PrevSuraText, PrevAyaId, PrevAyaText, Cumulative);

                dr.Close();

                selection = GetSelection(wordApp);
                // Tables[1] of the selection is the table holding it, which is still the new table
                // after the last row is typed.
                selection.Tables[1].Rows[1].Select();
                selection.Shading.Texture = WdTextureIndex.wdTextureNone;
                selection.Shading.ForegroundPatternColor = WdColor.wdColorAutomatic;
                selection.Shading.BackgroundPatternColor = WdColor.wdColorLightGreen;
                selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;

                // Every paragraph in the table gets 8 points of space before it.
                selection.Tables[1].Select();
                for (int i = 1; i <= selection.Paragraphs.Count; i++)
                    selection.Paragraphs[i].SpaceBefore = 8;

                selection.MoveUp(WdUnits.wdLine, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds every footnote. Each one is copied to the clipboard, deleted, and recreated on
        /// a range one word left of its old reference, with numbering that restarts on each page.
        /// The footnote separator is then made right-to-left, and the document is closed and
        /// reopened.
        /// </summary>
        private static void RebuildHashia(Microsoft.Office.Interop.Word.Application wordApp, Document Doc)
        {
            try
            {
                wordApp.ActiveWindow.View.Type = WdViewType.wdNormalView;
                Range SelRange = GetFullRange(Doc);
                SelRange.LanguageID = WdLanguageID.wdArabic;
                // Footnotes go at the bottom of the page, numbered in Arabic digits from 1 and
                // restarting on each page. These options are set again after the loop.
                FootnoteOptions footnoteOptions = SelRange.FootnoteOptions;
                footnoteOptions.Location = WdFootnoteLocation.wdBottomOfPage;
                footnoteOptions.StartingNumber = 1;
                footnoteOptions.NumberStyle = WdNoteNumberStyle.wdNoteNumberStyleArabic;
                footnoteOptions.NumberingRule = WdNumberingRule.wdRestartPage;
                footnoteOptions.LayoutColumns = 0;

                int i = 0;
                // i counts footnotes from 1. Each pass deletes footnote i and adds one back near
                // the same spot, so the count stays the same and i moves on to the next. The loop
                // ends when i passes the count read on that pass.
                while (true)
                {
                    i = i + 1;
                    // A folder C:\STOP stops the loop between footnotes. A message is shown, the
                    // folder is deleted only if it holds no files, and the routine returns without
                    // the separator, close and reopen steps.
                    if (System.IO.Directory.Exists(@"C:\STOP"))
                    {
                        MessageBox.Show(@"توقف البرنامج لوجود الفولدر  C:\STOP");
                        int fileCount = System.IO.Directory.GetFiles("C:\\Stop").Length;
                        if (fileCount == 0)
                            System.IO.Directory.Delete("C:\\STOP");
                        return;
                    }

                    if (i > GetFootnotesCount(Doc))
                        break;

                    Del1FootNote(Doc, i);

                    Selection selection = GetSelection(wordApp);
                    Move1WordLeft(selection);
                    AddFootNote(selection);
                    ApplyRTL(selection);
                    selection = GetSelection(wordApp);
                    // Pastes the copied footnote text at the selection left by AddFootNote and
                    // ApplyRTL.
                    SelPaste(selection);

                    // Handles pending window messages between footnotes, so the form keeps
                    // responding during a long loop.
                    Application.DoEvents();
                }

                SelRange = GetFullRange(Doc);

                footnoteOptions = SelRange.FootnoteOptions;
                footnoteOptions.Location = WdFootnoteLocation.wdBottomOfPage;
                footnoteOptions.NumberingRule = WdNumberingRule.wdRestartPage;
                footnoteOptions.StartingNumber = 1;
                footnoteOptions.NumberStyle = WdNoteNumberStyle.wdNoteNumberStyleArabic;
                footnoteOptions.LayoutColumns = 0;

                // Switches to normal view, then opens the footnotes pane or moves to the
                // footnotes, depending on the view type. The pane is then set to the footnote
                // separator.
                if (wordApp.ActiveWindow.View.SplitSpecial == WdSpecialPane.wdPaneNone)
                    wordApp.ActiveWindow.ActivePane.View.Type = WdViewType.wdNormalView;
                else
                    wordApp.ActiveWindow.View.Type = WdViewType.wdNormalView;

                if (wordApp.ActiveWindow.ActivePane.View.Type ==
                    WdViewType.wdPrintView || wordApp.ActiveWindow.ActivePane.View.Type == WdViewType.wdWebView
                    || wordApp.ActiveWindow.ActivePane.View.Type == WdViewType.wdPrintPreview)
                    wordApp.ActiveWindow.View.SeekView = WdSeekView.wdSeekFootnotes;
                else
                    wordApp.ActiveWindow.View.SplitSpecial = WdSpecialPane.wdPaneFootnotes;

                wordApp.ActiveWindow.View.SplitSpecial = WdSpecialPane.wdPaneFootnoteSeparator;
                Selection sel = GetSelection(wordApp);
                // The whole separator story is selected and made right-to-left, then the pane is
                // closed.
                sel.WholeStory();
                sel.RtlPara();
                wordApp.ActiveWindow.ActivePane.Close();

                // The full name is read before Close, and the same file is then opened again and
                // shown in print layout.
                String DocFullName = Doc.FullName;
                Doc.Close();

                Doc = wordApp.Documents.Open(DocFullName);

                if (wordApp.ActiveWindow.View.SplitSpecial == WdSpecialPane.wdPaneNone)
                    wordApp.ActiveWindow.ActivePane.View.Type = WdViewType.wdPrintView;
                else
                    wordApp.ActiveWindow.View.Type = WdViewType.wdPrintView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
