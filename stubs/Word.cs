// Stand-in for Word's interop assemblies (Microsoft.Office.Interop.Word, Microsoft.Vbe.Interop).
// Word is a host program that isn't on this machine, and Mono has no COM: this is a small
// in-memory document model with only the types and members that src/ calls, whose documents
// are plain UTF-8 text files (README). Enum members keep Word's values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Vbe.Interop;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel { wdAlertsNone = 0 }
    public enum WdAutoFitBehavior { wdAutoFitFixed = 0 }
    public enum WdCollapseDirection { wdCollapseEnd = 0 }
    public enum WdColor { wdColorAutomatic = -16777216, wdColorBlack = 0, wdColorLightGreen = 13434828 }
    public enum WdDefaultTableBehavior { wdWord9TableBehavior = 1 }
    public enum WdFieldType { wdFieldEmpty = -1, wdFieldIndexEntry = 4, wdFieldIndex = 8 }
    public enum WdFindWrap { wdFindStop = 0 }
    public enum WdFootnoteLocation { wdBottomOfPage = 0 }
    public enum WdInformation { wdActiveEndPageNumber = 3 }
    public enum WdLanguageID { wdArabic = 1025 }
    public enum WdMovementType { wdMove = 0 }
    public enum WdNoteNumberStyle { wdNoteNumberStyleArabic = 0 }
    public enum WdNumberingRule { wdRestartContinuous = 0, wdRestartPage = 2 }
    public enum WdParagraphAlignment { wdAlignParagraphCenter = 1 }
    public enum WdSeekView { wdSeekFootnotes = 7 }
    public enum WdSpecialPane { wdPaneNone = 0, wdPaneFootnotes = 7, wdPaneFootnoteSeparator = 11 }
    public enum WdTextureIndex { wdTextureNone = 0 }
    public enum WdUnits { wdWord = 2, wdLine = 5, wdStory = 6, wdCell = 12 }
    public enum WdViewType { wdNormalView = 1, wdPrintView = 3, wdPrintPreview = 4, wdWebView = 6 }

    /// <summary>
    /// A character in Word's own marks: \r ends a paragraph, \f breaks a page, \a ends a table
    /// cell, \u0002 is a footnote reference and \u0013 \u0014 \u0015 begin, separate and end a
    /// field. On a paragraph mark, Rtl is the paragraph's direction.
    /// </summary>
    internal struct Character
    {
        /// <summary>Word's marks besides the paragraph mark.</summary>
        public const string Marks = "\a\f\u0002\u0013\u0014\u0015";

        public char C;
        public int Color;
        public bool Rtl;

        public static List<Character> Plain(string text) =>
            text.Select(c => new Character { C = c, Color = (int)WdColor.wdColorAutomatic }).ToList();
    }

    /// <summary>
    /// The main story, a footnote or the footnote separator; each ends with a paragraph mark.
    /// Its ranges stay on their text while text is inserted or deleted before them.
    /// </summary>
    internal class Story
    {
        public readonly Document Doc;
        public readonly List<Character> Chars = new List<Character>();
        public readonly List<Range> Ranges = new List<Range>();

        public Story(Document doc, string text)
        {
            Doc = doc;
            Chars.AddRange(Character.Plain(text));
        }

        public string Text => new string(Chars.Select(c => c.C).ToArray());

        public int Length => Chars.Count;

        public int Count(char mark, int start, int end) => Chars.Skip(start).Take(end - start).Count(c => c.C == mark);

        public int PageAt(int position) => 1 + Count('\f', 0, position);

        public void Insert(int p, IList<Character> text)
        {
            // A footnote reference in the main story brings its footnote's story with it.
            int k = Count('\u0002', 0, p);
            if (this == Doc.Main)
                foreach (var c in text.Where(c => c.C == '\u0002'))
                    Doc.Notes.Insert(k++, new Story(Doc, "\r"));
            Chars.InsertRange(p, text);
            foreach (var r in Ranges)
            {
                if (r.end > p || r.end == p && r.start == p) r.end += text.Count;
                if (r.start >= p) r.start += text.Count;
            }
        }

        public void Delete(int p, int n)
        {
            if (this == Doc.Main)
                Doc.Notes.RemoveRange(Count('\u0002', 0, p), Count('\u0002', p, p + n));
            Chars.RemoveRange(p, n);
            foreach (var r in Ranges)
            {
                r.start = r.start <= p ? r.start : Math.Max(p, r.start - n);
                r.end = r.end <= p ? r.end : Math.Max(p, r.end - n);
            }
        }
    }

    public interface _Application
    {
        void Quit();
    }

    public class Application : _Application
    {
        /// <summary>
        /// Every application the stand-in started, as Word's running object table keeps them on
        /// Windows; a visible one prints its open documents when the process ends.
        /// </summary>
        public static readonly List<Application> Running = new List<Application>();
        internal static List<Character> Clipboard = new List<Character>();
        internal readonly List<Document> Docs = new List<Document>();

        static Application()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                foreach (var doc in Running.Where(a => a.Visible).SelectMany(a => a.Docs))
                    Console.Write("== document " + doc.FullName + "\n" + doc.Format());
            };
        }

        public Application()
        {
            Documents = new Documents(this);
            Selection = new Selection();
            ActiveWindow = new Window(this);
            Running.Add(this);
        }

        public WdAlertLevel DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public Documents Documents { get; }
        public Document ActiveDocument { get; internal set; }
        public Window ActiveWindow { get; }
        public Selection Selection { get; }

        public float InchesToPoints(float Inches) => Inches * 72;

        /// <summary>
        /// Empty here; Word's Activate brings its window to the front.
        /// </summary>
        public void Activate() { }

        /// <summary>
        /// Here Quit only forgets the open documents without saving them, and the object stays in
        /// Running; Word's Quit ends the Word process.
        /// </summary>
        public void Quit()
        {
            Docs.Clear();
            Visible = false;
        }

        internal Document Show(Document doc)
        {
            Docs.Add(doc);
            ActiveDocument = doc;
            Selection.Set(doc.Main, 0, 0);
            return doc;
        }
    }

    public class Documents
    {
        private readonly Application app;

        internal Documents(Application app) { this.app = app; }

        /// <summary>
        /// ReadOnly is ignored here, and Save writes the file back; Word opens the document
        /// read-only when it is true.
        /// </summary>
        public Document Open(object FileName, object ReadOnly = null) => app.Show(new Document(app, (string)FileName));

        public Document Add() => app.Show(new Document(app, null));
    }

    public interface _Document
    {
        void Close(object SaveChanges = null);
    }

    /// <summary>
    /// A document and its file: the main story one line a paragraph, with the marks written
    /// {a} {f} {n} {[} {|} {]}, {255} for a run in colour 255 up to {}, and {r} on a right to
    /// left paragraph; then sections headed "== footnote", "== separator", "== options" and
    /// "== vba TYPE NAME".
    /// </summary>
    public class Document : _Document
    {
        private const string Names = "afn[|]";
        internal readonly Application App;
        internal readonly Story Main, Separator;
        internal readonly List<Story> Notes = new List<Story>();

        internal Document(Application app, string path)
        {
            App = app;
            FullName = path;
            Main = new Story(this, "");
            Separator = new Story(this, "");
            if (path != null)
                Load(File.ReadAllLines(path));
            foreach (var story in Notes.Concat(new[] { Main, Separator }).Where(s => s.Length == 0))
                story.Chars.AddRange(Character.Plain("\r"));
        }

        public string FullName { get; }
        public FootnoteOptions FootnoteOptions { get; } = new FootnoteOptions();
        public VBProject VBProject { get; } = new VBProject();
        public Range Content => new Range(Main, 0, Main.Length);
        public Fields Fields => new Fields(this);
        public Tables Tables => new Tables(TableList());
        public Footnotes Footnotes => new Footnotes(this);

        public Range Range(object Start = null, object End = null)
        {
            int start = Start as int? ?? 0;
            return new Range(Main, start, End as int? ?? (Start == null ? Main.Length : start));
        }

        public void Save() => File.WriteAllText(FullName, Format());

        public void Close(object SaveChanges = null)
        {
            // Saves whenever SaveChanges isn't false, even if nothing changed; Word prompts the
            // user when it is omitted and the document has changes.
            if (!false.Equals(SaveChanges))
                Save();
            App.Docs.Remove(this);
            if (App.ActiveDocument == this)
                App.ActiveDocument = App.Docs.LastOrDefault();
        }

        /// <summary>Tables are runs of paragraphs made of cells, one paragraph a row.</summary>
        internal List<Table> TableList()
        {
            var tables = new List<Table>();
            string text = Main.Text;
            int start = -1;
            for (int p = 0, end; p < text.Length; p = end)
            {
                end = text.IndexOf('\r', p) + 1;
                bool row = text.IndexOf('\a', p, end - p) >= 0;
                if (row && start < 0)
                    start = p;
                if (start >= 0 && (!row || end == text.Length))
                {
                    tables.Add(new Table(new Range(Main, start, row ? end : p)));
                    start = -1;
                }
            }
            return tables;
        }

        /// <summary>An INDEX field's result: a paragraph for each entry of its XE fields.</summary>
        internal string Index(string code)
        {
            var pages = new SortedDictionary<string, SortedSet<int>>(StringComparer.Ordinal);
            foreach (Field field in Fields)
            {
                string entry = field.Code.Text;
                if (field.Type != WdFieldType.wdFieldIndexEntry || Switch(entry, "f") != Switch(code, "f"))
                    continue;
                entry = Regex.Match(entry, "XE\\s+\"([^\"]*)\"").Groups[1].Value;
                if (!pages.ContainsKey(entry))
                    pages[entry] = new SortedSet<int>();
                pages[entry].Add(Main.PageAt(field.Extent.start));
            }
            return string.Concat(pages.Select(p => p.Key + Switch(code, "e") + string.Join(", ", p.Value) + "\r"));
        }

        private static string Switch(string code, string name) =>
            Regex.Match(code, "\\\\" + name + "\\s+\"([^\"]*)\"").Groups[1].Value;

        private void Load(string[] lines)
        {
            Story story = Main;
            VBComponent component = null;
            foreach (string line in lines)
            {
                string[] words = line.Split(' ');
                if (words[0] != "==")
                {
                    if (story != null)
                        story.Chars.AddRange(Parse(line));
                    else
                        component.Code += line + "\n";
                    continue;
                }
                story = words[1] == "footnote" ? new Story(this, "") : words[1] == "separator" ? Separator : null;
                if (words[1] == "footnote")
                    Notes.Add(story);
                if (words[1] == "vba")
                    VBProject.VBComponents.List.Add(component = new VBComponent { Type = (vbext_ComponentType)int.Parse(words[2]), Name = words[3] });
                if (words[1] == "options")
                    foreach (string[] option in words.Skip(2).Select(w => w.Split('=')))
                    {
                        var property = typeof(FootnoteOptions).GetProperty(option[0]);
                        property.SetValue(FootnoteOptions, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, option[1]) : int.Parse(option[1]));
                    }
            }
        }

        private static List<Character> Parse(string line)
        {
            var chars = new List<Character>();
            int color = (int)WdColor.wdColorAutomatic;
            bool rtl = false;
            foreach (string part in Regex.Split(line, "(\\{[^{}]*\\})"))
            {
                string token = part.StartsWith("{") && part.EndsWith("}") ? part.Substring(1, part.Length - 2) : null;
                if (token == null)
                    chars.AddRange(part.Select(c => new Character { C = c, Color = color }));
                else if (token == "r")
                    rtl = true;
                else if (token.Length == 1 && Names.Contains(token))
                    chars.Add(new Character { C = Character.Marks[Names.IndexOf(token)], Color = color });
                else
                    color = token == "" ? (int)WdColor.wdColorAutomatic : int.Parse(token);
            }
            chars.Add(new Character { C = '\r', Color = (int)WdColor.wdColorAutomatic, Rtl = rtl });
            return chars;
        }

        internal string Format()
        {
            var text = new StringBuilder();
            Write(text, Main);
            foreach (var note in Notes)
                Write(text.Append("== footnote\n"), note);
            Write(text.Append("== separator\n"), Separator);
            text.Append("== options " + string.Join(" ", typeof(FootnoteOptions).GetProperties().Select(p => p.Name + "=" + p.GetValue(FootnoteOptions))) + "\n");
            foreach (VBComponent c in VBProject.VBComponents)
                text.Append("== vba " + (int)c.Type + " " + c.Name + "\n" + c.Code);
            return text.ToString();
        }

        private static void Write(StringBuilder text, Story story)
        {
            var line = new StringBuilder();
            int color = (int)WdColor.wdColorAutomatic;
            foreach (var c in story.Chars)
            {
                if (c.C == '\r')
                {
                    text.Append(c.Rtl ? "{r}" : "").Append(line).Append('\n');
                    line.Clear();
                    color = (int)WdColor.wdColorAutomatic;
                    continue;
                }
                if (c.Color != color)
                    line.Append(c.Color == (int)WdColor.wdColorAutomatic ? "{}" : "{" + c.Color + "}");
                color = c.Color;
                int mark = Character.Marks.IndexOf(c.C);
                line.Append(mark < 0 ? c.C.ToString() : "{" + Names[mark] + "}");
            }
        }
    }

    public class Range
    {
        internal Story Story;
        internal int start, end;
        private Find find;

        internal Range(Story story, int start, int end)
        {
            Story = story;
            this.start = start;
            this.end = end;
            story?.Ranges.Add(this);
        }

        public int End { get => end; set => end = value; }
        public string Text => Story.Text.Substring(start, end - start);
        public Find Find => find ?? (find = new Find(this));
        public Font Font => new Font(this);
        public Fields Fields => new Fields(Story.Doc);
        public Paragraphs Paragraphs => new Paragraphs(this);
        public Footnotes Footnotes => Story.Doc.Footnotes;
        public FootnoteOptions FootnoteOptions => Story.Doc.FootnoteOptions;
        public WdLanguageID LanguageID { get; set; }

        public Tables Tables =>
            new Tables(Story.Doc.TableList().Where(t => t.Range.start <= start && start < t.Range.end));

        /// <summary>
        /// Type is ignored: every request gives the page of the range's end, counted from page
        /// breaks only, whereas Word answers per information type.
        /// </summary>
        public int get_Information(WdInformation Type) => Story.PageAt(end);

        public void Select() => Story.Doc.App.Selection.Set(Story, start, end);

        public void Collapse(object Direction = null)
        {
            if (WdCollapseDirection.wdCollapseEnd.Equals(Direction))
                start = end;
            else
                end = start;
        }

        public void Copy() => Application.Clipboard = Story.Chars.GetRange(start, end - start);

        public void Paste() => Replace(Application.Clipboard);

        /// <summary>
        /// A range that isn't collapsed doesn't grow over the inserted text here, while Word's
        /// InsertAfter extends the range to include it.
        /// </summary>
        public void InsertAfter(string Text) => Story.Insert(Math.Min(end, Story.Length - 1), Character.Plain(Text));

        /// <summary>Puts text in place of the range; a story's last paragraph mark stays.</summary>
        internal void Replace(IList<Character> text)
        {
            int last = Math.Min(end, Story.Length - 1);
            if (last > start)
                Story.Delete(start, last - start);
            Story.Insert(start, text);
        }
    }

    /// <summary>The application's one selection: a range that moves between stories.</summary>
    public class Selection : Range
    {
        internal Selection() : base(null, 0, 0) { }

        public Range Range => new Range(Story, start, end);
        public Shading Shading { get; } = new Shading();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

        internal void Set(Story story, int start, int end)
        {
            Story?.Ranges.Remove(this);
            Story = story;
            this.start = start;
            this.end = end;
            story.Ranges.Add(this);
        }

        /// <summary>
        /// Unit and Extend are ignored: this always goes to the story's start, while Word's default
        /// unit, a line, moves only to the line's start.
        /// </summary>
        public void HomeKey(object Unit = null, object Extend = null) => Set(Story, 0, 0);

        public void EndKey(object Unit = null, object Extend = null)
        {
            int p = WdUnits.wdStory.Equals(Unit) ? Story.Length - 1 : Story.Text.IndexOf('\r', end);
            Set(Story, p, p);
        }

        public void WholeStory() => Set(Story, 0, Story.Length);

        /// <summary>
        /// Count is ignored, so this moves one unit at most; Word moves Count units.
        /// </summary>
        public void MoveLeft(object Unit = null, object Count = null, object Extend = null)
        {
            int p = start;
            if (WdUnits.wdWord.Equals(Unit))
            {
                while (p > 0 && char.IsWhiteSpace(Story.Chars[p - 1].C)) p--;
                while (p > 0 && !char.IsWhiteSpace(Story.Chars[p - 1].C)) p--;
            }
            else if (start == end && p > 0)
                p--;
            Set(Story, p, true.Equals(Extend) ? end : p);
        }

        /// <summary>Selects the next cell's text; from a row's last cell, the next row's first,
        /// which is added when the table ends there.</summary>
        public void MoveRight(object Unit = null, object Count = null, object Extend = null)
        {
            string text = Story.Text;
            int mark = text.IndexOf('\a', end), rowEnd = text.IndexOf('\r', mark), next = mark + 1;
            if (next == rowEnd)
            {
                next = rowEnd + 1;
                if (text.IndexOf('\a', next, text.IndexOf('\r', next) - next) < 0)
                {
                    int rowStart = text.LastIndexOf('\r', mark) + 1;
                    Story.Insert(next, Character.Plain(new string('\a', Story.Count('\a', rowStart, rowEnd)) + "\r"));
                    text = Story.Text;
                }
            }
            Set(Story, next, text.IndexOf('\a', next));
        }

        /// <summary>
        /// Unit and Count are ignored: this goes to the previous paragraph's start, where Word
        /// moves up by lines.
        /// </summary>
        public void MoveUp(object Unit = null, object Count = null, object Extend = null)
        {
            string text = Story.Text;
            int paragraph = start == 0 ? 0 : text.LastIndexOf('\r', start - 1) + 1;
            int p = paragraph < 2 ? 0 : text.LastIndexOf('\r', paragraph - 2) + 1;
            Set(Story, p, p);
        }

        public void TypeText(string Text) => Replace(Character.Plain(Text));

        /// <summary>
        /// Unit and Count are ignored, and a collapsed selection deletes nothing here; Word deletes
        /// the next character then.
        /// </summary>
        public void Delete(object Unit = null, object Count = null)
        {
            if (end > start)
                Story.Delete(start, end - start);
        }

        public void RtlPara()
        {
            foreach (Paragraph paragraph in Paragraphs)
            {
                var mark = Story.Chars[paragraph.Range.end - 1];
                mark.Rtl = true;
                Story.Chars[paragraph.Range.end - 1] = mark;
            }
        }
    }

    public class Font
    {
        private readonly Range range;
        private WdColor color = WdColor.wdColorAutomatic;

        internal Font(Range range) { this.range = range; }

        /// <summary>A range's colour when it is one colour, else wdUndefined (9999999).</summary>
        public WdColor Color
        {
            get
            {
                if (range == null)
                    return color;
                var colors = range.Story.Chars.GetRange(range.start, range.end - range.start).Select(c => c.Color).Distinct().ToList();
                return (WdColor)(colors.Count == 1 ? colors[0] : 9999999);
            }
            set
            {
                if (range == null)
                    color = value;
                else
                    for (int i = range.start; i < range.end; i++)
                    {
                        var c = range.Story.Chars[i];
                        c.Color = (int)value;
                        range.Story.Chars[i] = c;
                    }
            }
        }
    }

    public class Replacement
    {
        public string Text { get; set; }
    }

    public class Find
    {
        private readonly Range range;

        internal Find(Range range) { this.range = range; }

        public Font Font { get; private set; } = new Font(null);
        public Replacement Replacement { get; } = new Replacement();
        public string Text { get; set; } = "";
        public bool Forward { get; set; } = true;
        public WdFindWrap Wrap { get; set; }
        public bool Format { get; set; }

        public void ClearFormatting() => Font = new Font(null);

        /// <summary>
        /// Moves the range to the next occurrence of the text from where the range starts or,
        /// with Format and no text, to the next run in Font.Color (marks end a run).
        /// </summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null,
            object MatchWildcards = null, object MatchSoundsLike = null, object MatchAllWordForms = null,
            object Forward = null, object Wrap = null, object Format = null, object ReplaceWith = null,
            object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            // Replace, ReplaceWith, Forward, Wrap and the match options are ignored: this only
            // finds, forward and case-sensitively, with no wrap, while Word honours them and can
            // replace.
            string text = FindText as string ?? Text;
            var chars = range.Story.Chars;
            int start = range.start, end;
            Func<int, bool> inRun = i => i < chars.Count && chars[i].Color == (int)Font.Color && chars[i].C != '\r' && !Character.Marks.Contains(chars[i].C);
            if (text != "")
            {
                start = range.Story.Text.IndexOf(text, start, StringComparison.Ordinal);
                end = start + text.Length;
            }
            else if (this.Format)
            {
                while (start < chars.Count && !inRun(start)) start++;
                for (end = start; inRun(end); end++) { }
            }
            else
                return false;
            if (start < 0 || start == end)
                return false;
            range.start = start;
            range.end = end;
            return true;
        }
    }

    public class Field
    {
        internal readonly Range Extent;

        internal Field(Range extent) { Extent = extent; }

        /// <summary>The field's code: from its begin mark to its separator or end mark.</summary>
        public Range Code
        {
            get
            {
                string text = Extent.Text;
                int i = 1;
                for (int depth = 0; i < text.Length - 1 && !(text[i] == '\u0014' && depth == 0); i++)
                    depth += text[i] == '\u0013' ? 1 : text[i] == '\u0015' ? -1 : 0;
                return new Range(Extent.Story, Extent.start + 1, Extent.start + i);
            }
        }

        public WdFieldType Type
        {
            get
            {
                string name = Code.Text.Trim().Split(' ')[0];
                return name == "XE" ? WdFieldType.wdFieldIndexEntry : name == "INDEX" ? WdFieldType.wdFieldIndex : WdFieldType.wdFieldEmpty;
            }
        }

        public void Delete() => Extent.Story.Delete(Extent.start, Extent.end - Extent.start);

        public void Select() => Extent.Select();
    }

    /// <summary>The main story's fields, found again at each use.</summary>
    public class Fields : IEnumerable
    {
        private readonly Document doc;

        internal Fields(Document doc) { this.doc = doc; }

        public int Count => List().Count;

        public Field this[int Index] => List()[Index - 1];

        /// <summary>Walks the fields by position, as Word's live collection does.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return this[i];
        }

        /// <summary>Puts a field with the code in place of the range; an INDEX field gets its result.</summary>
        public void Add(Range Range, object Type = null, object Text = null, object PreserveFormatting = null)
        {
            // Type is ignored and Text must hold the whole field code, as Word expects only with
            // wdFieldEmpty; a null Text throws here.
            string code = (string)Text;
            string result = code.StartsWith("INDEX") ? "\u0014" + doc.Index(code) : "";
            Range.Replace(Character.Plain("\u0013" + code + result + "\u0015"));
        }

        private List<Field> List()
        {
            var fields = new List<Field>();
            var begins = new Stack<int>();
            for (int i = 0; i < doc.Main.Length; i++)
                if (doc.Main.Chars[i].C == '\u0013')
                    begins.Push(i);
                else if (doc.Main.Chars[i].C == '\u0015' && begins.Count > 0)
                    fields.Add(new Field(new Range(doc.Main, begins.Pop(), i + 1)));
            return fields.OrderBy(f => f.Extent.start).ToList();
        }
    }

    /// <summary>A collection that counts from 1, as Word's do.</summary>
    public class Items<T> : IEnumerable
    {
        internal readonly List<T> List;

        internal Items(IEnumerable<T> items) { List = items.ToList(); }

        public int Count => List.Count;

        public T this[int Index] => List[Index - 1];

        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class Tables : Items<Table>
    {
        internal Tables(IEnumerable<Table> tables) : base(tables) { }

        /// <summary>Puts an empty table at the range and leaves the selection in its first cell.</summary>
        public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null)
        {
            int p = Range.start;
            Range.Replace(Character.Plain(string.Concat(Enumerable.Repeat(new string('\a', NumColumns) + "\r", NumRows))));
            Range.Story.Doc.App.Selection.Set(Range.Story, p, p);
            return Range.Story.Doc.TableList().First(t => t.Range.start <= p && p < t.Range.end);
        }
    }

    public class Table
    {
        internal Table(Range range) { Range = range; }

        public Range Range { get; }

        public Items<Range> Rows => new Items<Range>(new Paragraphs(Range).List.Select(p => p.Range));

        public Items<Column> Columns => new Items<Column>(Rows[1].Text.Where(c => c == '\a').Select(c => new Column()));

        public Cell Cell(int Row, int Column)
        {
            var row = Rows[Row];
            int start = row.start;
            for (int c = 1; c < Column; c++)
                start = row.Story.Text.IndexOf('\a', start) + 1;
            return new Cell(new Range(row.Story, start, row.Story.Text.IndexOf('\a', start) + 1));
        }

        public void Select() => Range.Select();
    }

    public class Cell
    {
        internal Cell(Range range) { Range = range; }

        public Range Range { get; }
    }

    public class Column
    {
        public float PreferredWidth { get; set; }
    }

    public class Paragraph
    {
        internal Paragraph(Range range) { Range = range; }

        public Range Range { get; }
        public float SpaceBefore { get; set; }
    }

    /// <summary>The paragraphs that the range touches.</summary>
    public class Paragraphs : Items<Paragraph>
    {
        private readonly Range range;

        internal Paragraphs(Range range) : base(Of(range)) { this.range = range; }

        public Paragraph Last => this[Count];

        public void Add() => range.Story.Insert(Math.Min(range.end, range.Story.Length - 1), Character.Plain("\r"));

        private static IEnumerable<Paragraph> Of(Range range)
        {
            string text = range.Story.Text;
            int p = range.start == 0 ? 0 : text.LastIndexOf('\r', range.start - 1) + 1;
            do
            {
                int end = text.IndexOf('\r', p) + 1;
                yield return new Paragraph(new Range(range.Story, p, end));
                p = end;
            } while (p < range.end);
        }
    }

    public class Footnote
    {
        private readonly Document doc;
        private readonly int index;

        internal Footnote(Document doc, int index)
        {
            this.doc = doc;
            this.index = index;
        }

        private int Position
        {
            get
            {
                int p = -1;
                for (int n = 0; n <= index; n++)
                    p = doc.Main.Text.IndexOf('\u0002', p + 1);
                return p;
            }
        }

        public Range Reference => new Range(doc.Main, Position, Position + 1);
        public Range Range => new Range(doc.Notes[index], 0, doc.Notes[index].Length - 1);

        public void Delete() => doc.Main.Delete(Position, 1);
    }

    public class Footnotes
    {
        private readonly Document doc;

        internal Footnotes(Document doc) { this.doc = doc; }

        public int Count => doc.Notes.Count;

        public Footnote this[int Index] => new Footnote(doc, Index - 1);

        /// <summary>Puts a reference at the range's end; the selection goes to the new footnote.</summary>
        public Footnote Add(Range Range, object Reference = null, object Text = null)
        {
            int index = doc.Main.Count('\u0002', 0, Range.end);
            doc.Main.Insert(Range.end, Character.Plain("\u0002"));
            doc.App.Selection.Set(doc.Notes[index], 0, 0);
            return this[index + 1];
        }
    }

    public class FootnoteOptions
    {
        public WdFootnoteLocation Location { get; set; }
        public WdNumberingRule NumberingRule { get; set; }
        public int StartingNumber { get; set; } = 1;
        public WdNoteNumberStyle NumberStyle { get; set; }
        public int LayoutColumns { get; set; }
    }

    public class Shading
    {
        public WdTextureIndex Texture { get; set; }
        public WdColor ForegroundPatternColor { get; set; }
        public WdColor BackgroundPatternColor { get; set; }
    }

    public class ParagraphFormat
    {
        public WdParagraphAlignment Alignment { get; set; }
    }

    public class Window
    {
        internal Window(Application app)
        {
            View = new View(app);
            ActivePane = new Pane(View);
        }

        public View View { get; }
        public Pane ActivePane { get; }
    }

    public class Pane
    {
        internal Pane(View view) { View = view; }

        public View View { get; }

        public void Close() => View.SplitSpecial = WdSpecialPane.wdPaneNone;
    }

    public class View
    {
        private readonly Application app;
        private WdSpecialPane pane;
        private Range back;

        internal View(Application app) { this.app = app; }

        public WdViewType Type { get; set; } = WdViewType.wdPrintView;
        public WdSeekView SeekView { get; set; }

        /// <summary>The separator pane takes the selection into the separator's story; leaving
        /// it brings the selection back.</summary>
        public WdSpecialPane SplitSpecial
        {
            get => pane;
            set
            {
                var selection = app.Selection;
                if (back != null)
                    selection.Set(back.Story, back.start, back.end);
                back = null;
                if (value == WdSpecialPane.wdPaneFootnoteSeparator)
                {
                    back = selection.Range;
                    selection.Set(selection.Story.Doc.Separator, 0, 0);
                }
                pane = value;
            }
        }
    }
}

namespace Microsoft.Vbe.Interop
{
    public enum vbext_ComponentType { vbext_ct_StdModule = 1, vbext_ct_MSForm = 3 }

    public class VBProject
    {
        public VBComponents VBComponents { get; } = new VBComponents();
    }

    public class VBComponent
    {
        internal string Code = "";

        public string Name { get; internal set; }
        public vbext_ComponentType Type { get; internal set; }

        public void Export(string FileName) => File.WriteAllText(FileName, "Attribute VB_Name = \"" + Name + "\"\n" + Code);
    }

    public class VBComponents : IEnumerable
    {
        internal readonly List<VBComponent> List = new List<VBComponent>();

        public IEnumerator GetEnumerator() => List.GetEnumerator();

        /// <summary>Throws when no component has the name.</summary>
        public VBComponent Item(object Index) => List.First(c => c.Name == (string)Index);

        public void Remove(VBComponent VBComponent) => List.Remove(VBComponent);

        /// <summary>Adds a component from an exported file, named by its Attribute VB_Name line.</summary>
        public VBComponent Import(string FileName)
        {
            var lines = File.ReadAllLines(FileName);
            var component = new VBComponent
            {
                Name = lines.Select(l => Regex.Match(l, "^Attribute VB_Name = \"(.*)\"")).First(m => m.Success).Groups[1].Value,
                Type = FileName.EndsWith(".frm") ? vbext_ComponentType.vbext_ct_MSForm : vbext_ComponentType.vbext_ct_StdModule,
                Code = string.Concat(lines.Where(l => !l.StartsWith("Attribute VB_Name")).Select(l => l + "\n")),
            };
            List.Add(component);
            return component;
        }
    }
}
