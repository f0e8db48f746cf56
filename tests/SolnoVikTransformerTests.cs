/*
 * Tests run SolnoVikTransformer on RTF files in a fresh temporary folder and check the output it
 * writes beside the input as name_output.rtf. Each folder is deleted only after every assertion
 * before it passes.
 */
using System;
using System.IO;
using solnovik;
using Xunit;

public class SolnoVikTransformerTests
{
    static string NewFolder()
    {
        // A GUID name keeps repeated runs from sharing a folder.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void ConvertsTheTextOfEachRecognisedFont()
    {
        string dir = NewFolder();
        string path = Path.Combine(dir, "doc.rtf");
        // f1 shares fcharset2 with the converted fonts, so the font name, not the charset, must
        // select conversion; f0 and f1 must pass through unchanged.
        File.WriteAllText(path,
            @"{\rtf1\ansi\deff0{\fonttbl{\f0\fswiss Arial;}{\f1\fnil\fcharset2 Wingdings;}" +
            @"{\f2\fnil\fcharset2 Solnovik  Primary;}{\f3\fnil\fcharset2 Washrax Secondary;}" +
            @"{\f4\fnil AEthiopia Set I;}{\f5\fnil AEthiopia Set II;}}" + "\n" +
            @"{\f0 Hello}{\f1 \'41}{\f2 \'41\'42\endash y}{\f3 \'41\'30}{\f4 ABC\'81\endash y A\lquote x}{\f5 AB12}}");

        new SolnoVikTransformer(path);

        string output = File.ReadAllText(Path.Combine(dir, "doc_output.rtf"));
        Assert.Equal(
            @"{\rtf1\ansi\deff0{\fonttbl{\f0\fswiss Arial;}{\f1\fnil\fcharset2 Wingdings;}" +
            @"{\f2\fnil\fcharset0 Ethiopic SolnoVik SemiBold;}{\f3\fnil\fcharset0 Ethiopic SolnoVik SemiBold;}" +
            @"{\f4\fnil Ethiopic SolnoVik SemiBold;}{\f5\fnil Ethiopic SolnoVik SemiBold;}}" + "\n" +
            @"{\f0 Hello}{\f1 \'41}{\f2 \u4608\'3f\u4609\'3f\endash y}{\f3 \u4624\'3f\u4988\'3f}" +
            @"{\f4 \u4608\'3f\u4609\'3f\u4610\'3f\'81\u4756\'3f\u4705\'3f \u4608\'3f\u4734\'3f\u4704\'3f}" +
            @"{\f5 \u4624\'3f\u4625\'3f\u4969\'3f\u4970\'3f}}", output);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ReportsAMissingOrMisnamedFileAndWritesNothing()
    {
        string dir = NewFolder();
        File.WriteAllText(Path.Combine(dir, "doc.txt"), @"{\rtf1{\fonttbl{\f0 Solnovik  Primary;}}}");

        new SolnoVikTransformer(Path.Combine(dir, "doc.txt"));
        new SolnoVikTransformer(Path.Combine(dir, "missing.rtf"));

        // Only the input remains, so neither call wrote an output file.
        Assert.Equal(new[] { Path.Combine(dir, "doc.txt") }, Directory.GetFiles(dir));
        Directory.Delete(dir, true);
    }
}
