/*
 * These xUnit tests run the DataCutter program as a separate process under mono, and also call its
 * _cutter method directly, to check how it finds embedded files by their byte signatures and cuts
 * them out. Each test instance builds a temporary directory holding data.bin, which has two small
 * PNG-like blocks set between filler text. The tests then check exit codes, console text, the cut
 * files written next to the input, and the index file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Datacutter;
using Xunit;

public class DataCutterTests : IDisposable
{
    static readonly byte[] PngStart = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
    static readonly byte[] PngEnd = { 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82 };
    /// <summary>
    /// Each PNG block is the start bytes, then a distinct ASCII body, then the end bytes, so the
    /// two cut results can be told apart.
    /// </summary>
    static readonly byte[] Png1 = Join(PngStart, Bytes("IHDRfirst"), PngEnd);
    static readonly byte[] Png2 = Join(PngStart, Bytes("IHDRsecond"), PngEnd);

    /// <summary>
    /// A fresh GUID directory per test instance keeps tests apart; xUnit creates a new instance for
    /// each test, and Dispose removes the directory afterwards.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    readonly string data;

    public DataCutterTests()
    {
        Directory.CreateDirectory(dir);
        data = Path.Combine(dir, "data.bin");
        // The layout is "leading", Png1, "between", Png2, "trailing", which gives exactly two
        // signature hits.
        File.WriteAllBytes(data, Join(Bytes("leading"), Png1, Bytes("between"), Png2, Bytes("trailing")));
    }

    public void Dispose() => Directory.Delete(dir, true);

    static byte[] Bytes(string s) => System.Text.Encoding.ASCII.GetBytes(s);
    static byte[] Join(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

    // Starts the built exe, as a user would: help() ends the whole process.
    static (int code, string output) Run(params string[] args)
    {
        var exe = typeof(DataCutter).Assembly.Location;
        // Each argument is wrapped in quotes so that temp paths containing spaces stay one
        // argument.
        var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
        { UseShellExecute = false, RedirectStandardOutput = true };
        using (var p = Process.Start(info))
        {
            // Standard output is read to the end before WaitForExit, so the child cannot block on
            // a full pipe.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output);
        }
    }

    [Fact]
    public void TooFewArgumentsPrintUsageAndExit1()
    {
        // Passing no arguments, or only a type and a path, must both produce the usage text and
        // exit code 1.
        foreach (var args in new[] { new string[0], new[] { "-png", data } })
        {
            var (code, output) = Run(args);
            Assert.Equal(1, code);
            Assert.Contains("./DatacutterCmdMain.exe -wmv MOVIE.dat 4096 -e", output);
        }
    }

    [Fact]
    public void ArgumentErrorsPrintUsageAndExit1()
    {
        var (code, output) = Run("-jpg", data, "4096", "-e");
        Assert.Equal(1, code);
        Assert.Contains("cmdERR", output);
        Assert.Contains("MOVIE.dat", output);
        // Only data.bin remains, so the rejected "-jpg" type wrote nothing.
        Assert.Single(Directory.GetFiles(dir));

        (code, output) = Run("-png", data, "4096", "-x");
        Assert.Equal(1, code);
        Assert.Contains("MOVIE.dat", output);
    }

    [Fact]
    public void SplitCutsEachPngAndWritesIndex()
    {
        var (code, output) = Run("-png", data, "64", "-e");
        Assert.Equal(0, code);
        Assert.Contains("Enable FileCut 2 /:BaseBuff 64", output);
        // With -e and a 64-byte buffer, the first piece runs from the file start through the first
        // signature, and each later piece is one whole PNG.
        Assert.Equal(Join(Bytes("leading"), PngStart), File.ReadAllBytes(data + "cut1.png"));
        Assert.Equal(Png1, File.ReadAllBytes(data + "cut2.png"));
        Assert.Equal(Png2, File.ReadAllBytes(data + "cut3.png"));
        var index = File.ReadAllLines(data + "_.png.idx");
        Assert.Equal("FileNo,BlockNo,KITEN,Filesize", index[0]);
        // The index has a header, then one row per hit, numbered 1 and 2.
        Assert.Equal(new[] { "1", "2" }, index.Skip(1).Select(l => l.Split(',')[0]));
    }

    [Fact]
    public void ScanOnlyCountsAndIndexesWithoutCutting()
    {
        // Both "-f" and having no mode flag count hits and write the three-line index, but write
        // no cut files.
        foreach (var args in new[] { new[] { "-png", data, "4096", "-f" }, new[] { "-png", data, "4096" } })
        {
            var (code, output) = Run(args);
            Assert.Equal(0, code);
            Assert.Contains("Enable FileCut 2 /:BaseBuff 4096", output);
            Assert.Equal(3, File.ReadAllLines(data + "_.png.idx").Length);
            Assert.Empty(Directory.GetFiles(dir, "*cut*"));
        }
    }

    [Fact]
    public void CallerGivesNameDirectoryAndTextBox()
    {
        var outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName + Path.DirectorySeparatorChar;
        var cutter = new DataCutter { DebugTB = new TextBox { Multiline = true } };
        // With a name prefix and an output directory, the pieces are named "part" plus a number
        // inside outDir. The return value is the hit count, and the hit numbers also appear as
        // lines in DebugTB.
        Assert.Equal(2, cutter._cutter(data, new FileAttributeSet("-png"), 4096, true, false, "part", outDir));
        Assert.Equal(Png2, File.ReadAllBytes(outDir + "part3.png"));
        Assert.Equal(new[] { "1", "2" }, cutter.DebugTB.Lines.Where(l => l != "").ToArray());
    }

    byte[] CutSecond(string type, byte[] input, int buffer)
    {
        File.WriteAllBytes(data, input);
        // Passing null for the name and the directory makes the output go next to data, named data
        // + "cut" + number + extension.
        new DataCutter()._cutter(data, new FileAttributeSet(type), buffer, true, false, null, null);
        return File.ReadAllBytes(data + "cut2." + type.Substring(1));
    }

    [Fact]
    public void SignatureSplitAcrossReadBlocksIsFound()
    {
        // The 3-byte buffer is shorter than the 8-byte signature, so the signature must be matched
        // across several reads.
        Assert.Equal(Png1, CutSecond("-png", Join(Bytes("x"), Png1), 3));
    }

    [Fact]
    public void WmvStopsAtItsEndMarker()
    {
        var wmv = Join(new byte[] { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C }, Bytes("movie"), PngStart);
        // The expected piece ends with the eight PngStart bytes, so the "rest" that follows is
        // left out.
        Assert.Equal(wmv, CutSecond("-wmv", Join(wmv, Bytes("rest")), 4096));
    }

    [Fact]
    public void OggRunsUpToTheNextSignature()
    {
        var ogg = new byte[] { 0x4F, 0x67, 0x67, 0x53, 0x00, 0x02, 0x00 };
        // The second piece includes the next ogg signature, and "two" falls outside it.
        Assert.Equal(Join(ogg, Bytes("one"), ogg), CutSecond("-ogg", Join(ogg, Bytes("one"), ogg, Bytes("two")), 4096));
    }
}
