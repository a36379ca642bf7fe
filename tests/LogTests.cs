/// <summary>
/// Checks that LogMessage and LogException append to dorrezo.log in the working folder, each entry
/// opening with a timestamp.
/// </summary>
public class LogTests {
    private static string[] Lines() {
        // A missing log counts as empty, so the first run compares against zero lines.
        return System.IO.File.Exists("dorrezo.log") ? System.IO.File.ReadAllLines("dorrezo.log") : new string[0];
    }

    [Xunit.Fact]
    public void EachCallAppendsOneTimestampedEntry() {
        string[] before = Lines();
        FingerUploader.LogMessage("scanner opened");
        FingerUploader.LogException("upload failed", new System.InvalidOperationException("no reply"));
        string[] after = Lines();
        // Five new lines: one from LogMessage and four from LogException, which writes its heading
        // first and then its "  Message:" line.
        Xunit.Assert.Equal(before.Length + 5, after.Length);
        // The stamp reads yyyy.MM.dd HH:mm:ss followed by " : ".
        System.Text.RegularExpressions.Regex stamp = new System.Text.RegularExpressions.Regex(@"^\d{4}\.\d\d\.\d\d \d\d:\d\d:\d\d : ");
        Xunit.Assert.Matches(stamp, after[before.Length]);
        Xunit.Assert.EndsWith(" : scanner opened", after[before.Length]);
        Xunit.Assert.Matches(stamp, after[before.Length + 1]);
        Xunit.Assert.EndsWith(" : upload failed", after[before.Length + 1]);
        Xunit.Assert.Equal("  Message: no reply", after[before.Length + 2]);
    }
}
