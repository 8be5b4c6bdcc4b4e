/*
 * Tests, through an AppDriver, the rules behind the MAUI app's file list and its Compact action.
 * These are how hide words are matched under the regex and case options, how extensions and
 * excluded directory names filter the list, how saved tick states are restored and pruned, and how
 * PDF, DOCX and RTF files become plain text. Each test writes files into the driver's project
 * folder and sets the option boxes. It types the project path last, and that is what fills the
 * list.
 */
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace CompactForIA.MAUI.Tests;

/// <summary>The rules that the list and Compact rest on.</summary>
public class RulesTests
{
    /// <summary>Compacts, answers No to opening the folder, and returns the output file's text.</summary>
    private static string Compact(AppDriver app)
    {
        // Counts the pieces the log splits into before this run, so the wait ends only when this
        // compact adds a marker, not on one left by an earlier run; after two runs Split gives 3
        // and the wait needs 4.
        var shown = app.Output.Split("[File Created]").Length;
        // Set before the click, because the open-folder question comes while the compact is
        // running.
        app.Answer("n");
        app.Click("btnCompact");
        AppDriver.WaitFor(() => app.Output.Split("[File Created]").Length > shown);
        return File.ReadAllText(app.OutputFile);
    }

    [Fact]
    public void HideWordsFollowTheRegexAndCaseOptionsAndRefuseInvalidPatterns()
    {
        using var app = new AppDriver();
        app.AddFile("a.cs", "Key1 a.c abc");
        app.Type("txtPath", app.Project);

        // One pattern per line; the middle one, "([", is not a valid regular expression, so the
        // whole compact is refused and no output file is written.
        app.Type("txtHideWords", "key\\d\n([\na.c");
        app.Click("btnCompact");
        AppDriver.WaitFor(() => app.Output.Contains("[Error] Invalid hide word pattern \"([\""));
        Assert.False(File.Exists(app.OutputFile));

        app.Type("txtHideWords", "key\\d\na.c");
        // With regex on and case ignored, "key\d" removes "Key1" and "a.c" removes both "a.c" and
        // "abc", since the dot matches any character; only the two spaces remain.
        Assert.EndsWith("\n  \n\n", Compact(app));

        app.Find<CheckBox>("chkUseRegex").IsChecked = false;
        // As literal text, "key\d" occurs nowhere and "a.c" removes only the literal "a.c", so
        // "Key1  abc" remains.
        Assert.EndsWith("\nKey1  abc\n\n", Compact(app));

        app.Find<CheckBox>("chkUseRegex").IsChecked = true;
        app.Find<CheckBox>("chkCaseSensitive").IsChecked = true;
        // Case-sensitive regex leaves "Key1", which lower-case "key" does not match, while "a.c"
        // still removes "a.c" and "abc".
        Assert.EndsWith("\nKey1  \n\n", Compact(app));
    }

    [Fact]
    public void ListNormalisesExtensionsAndSkipsExcludedNamesAtAnyDepth()
    {
        using var app = new AppDriver();
        var cs = app.AddFile("a.cs");
        var js = app.AddFile(Path.Combine("web", "b.JS"));
        app.AddFile("c.json");
        app.AddFile(Path.Combine("web", "lib", "OBJ", "d.cs"));
        // "CS" without a dot and mixed-case ".Js" must still match a.cs and b.JS; c.json stays out
        // because the whole extension must match.
        app.Type("txtExtensions", "CS;.Js");
        // Lower-case "obj" must exclude the "OBJ" folder two levels down, so d.cs is not listed.
        app.Type("txtExcludeDirectories", "obj");

        app.Type("txtPath", app.Project);

        // Sorted so the list's row order doesn't matter; the path ending in a.cs sorts before the
        // one under web.
        Assert.Equal(new[] { cs, js }, app.Rows().Select(AppDriver.PathOf).Order());
    }

    [Fact]
    public void ListRestoresSavedStatesAndDropsStaleOnes()
    {
        using var app = new AppDriver();
        var unticked = app.AddFile("a.cs");
        var added = app.AddFile("b.cs");
        Directory.CreateDirectory(Path.GetDirectoryName(app.SettingsFile)!);
        // a.cs is saved as unticked and gone.cs, which does not exist, as ticked; b.cs has no
        // entry and must come up ticked.
        File.WriteAllText(app.SettingsFile, $"{{\"Files\":{{\"{unticked}\":false,\"{Path.Combine(app.Project, "gone.cs")}\":true}}}}");

        app.Type("txtPath", app.Project);
        // Changing a box rewrites the settings, so the last check reads a file saved after the
        // list was rebuilt, not the one written above.
        app.Type("txtHideWords", "x");

        var rows = app.Rows().ToDictionary(AppDriver.PathOf, row => row.IsChecked);
        Assert.False(rows[unticked]);
        Assert.True(rows[added]);
        Assert.DoesNotContain("gone.cs", app.SavedSettings());
    }

    [Fact]
    public void CompactExtractsTheTextOfPdfDocxAndRtfFiles()
    {
        using var app = new AppDriver();
        var pdf = new PdfDocumentBuilder();
        var font = pdf.AddStandard14Font(Standard14Font.Helvetica);
        // Two words of one line, the left one a point lower.
        var page = pdf.AddPage(595, 842);
        // "Hello" sits one point below "PDF"; the output needs them joined on one line with a
        // single space across the gap before x=90.
        page.AddText("Hello", 12, new PdfPoint(50, 699), font);
        page.AddText("PDF", 12, new PdfPoint(90, 700), font);
        File.WriteAllBytes(Path.Combine(app.Project, "a.pdf"), pdf.Build());
        // Disposing the document at the end of this block writes and closes it before the compact
        // reads it.
        using (var docx = WordprocessingDocument.Create(Path.Combine(app.Project, "b.docx"), DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            // The word is split across two runs; they must be joined with nothing between them to
            // give "Hello DOCX".
            docx.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("Hel")), new W.Run(new W.Text("lo DOCX")))));
        }
        // The font table and the \b, \b0 and \par control words must be dropped, leaving "Hello
        // RTF".
        app.AddFile("c.rtf", @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Hello \b RTF\b0\par}");
        app.Type("txtExtensions", ".pdf;.docx;.rtf");
        app.Type("txtPath", app.Project);

        var output = Compact(app);

        Assert.Contains("Hello PDF", output);
        Assert.Contains("Hello DOCX", output);
        Assert.Contains("Hello RTF", output);
    }
}
