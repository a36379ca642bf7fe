/// <summary>
/// Runs FingerUploader.UploadFingerprint against a RecordingService, with data.dat and data1.dat
/// written as text in the working folder so that request bodies can be searched for them. The tests
/// check which route each mode posts to and how the JSON "code" becomes ScanResult. They also check
/// that mode 1 reads access_token, receiptNo and requestId from HKCU Software\DORREZO, and they
/// check the uploader's own failure codes. Dispose closes the listener and removes that registry
/// key.
/// </summary>
public class UploadTests : System.IDisposable {
    private readonly RecordingService service = new RecordingService();

    public UploadTests() {
        System.IO.File.WriteAllText("data.dat", "first-image");
        System.IO.File.WriteAllText("data1.dat", "second-image");
    }

    public void Dispose() {
        service.Dispose();
        // The false argument lets the call pass when the key was never created.
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("Software\\DORREZO", false);
    }

    private void AssertBothFilesArrived(int request) {
        string body = service.Bodies[request];
        Xunit.Assert.Contains("data.dat", body);
        Xunit.Assert.Contains("first-image", body);
        Xunit.Assert.Contains("data1.dat", body);
        Xunit.Assert.Contains("second-image", body);
    }

    [Xunit.Fact]
    public void ModesTwoToFourPostBothFilesWithTheLoginName() {
        service.Reply = "{\"code\":\"409\",\"message\":\"busy\"}";
        ScanResult result = FingerUploader.UploadFingerprint(2, "bold");
        // A code in the reply other than "200" is returned as Code, together with the reply's
        // message.
        Xunit.Assert.Equal(409, result.Code);
        Xunit.Assert.Equal("busy", result.Message);
        result = FingerUploader.UploadFingerprint(3, "bold");
        Xunit.Assert.Equal(409, result.Code);
        service.Reply = "{\"code\":\"200\",\"message\":\"ok\"}";
        result = FingerUploader.UploadFingerprint(4, "bold");
        // A "200" reply maps to 0 with a fixed message rather than the reply's message.
        Xunit.Assert.Equal(0, result.Code);
        Xunit.Assert.Equal("Баталгаажуулах хүсэлтийг илгээлээ.", result.Message);
        // Mode 2 posts to uploadTooth, mode 3 to upload and mode 4 to uploadFinger, each with
        // loginname in the query.
        Xunit.Assert.Equal(new string[] { "/uploadTooth?loginname=bold", "/upload?loginname=bold", "/uploadFinger?loginname=bold" }, service.Urls);
        for (int request = 0; request < 3; request++) {
            AssertBothFilesArrived(request);
        }
    }

    [Xunit.Fact]
    public void ModeOneTakesItsValuesFromTheRegistry() {
        service.Reply = "{\"code\":\"410\",\"message\":\"expired\"}";
        Xunit.Assert.Equal(102, FingerUploader.UploadFingerprint(1, "bold").Code);
        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\DORREZO")) {
            key.SetValue("access_token", "tok");
            key.SetValue("receiptNo", "r7");
        }
        // 102 comes back both with no key and with requestId missing, and no request reaches the
        // service.
        Xunit.Assert.Equal(102, FingerUploader.UploadFingerprint(1, "bold").Code);
        Xunit.Assert.Empty(service.Urls);
        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\DORREZO")) {
            key.SetValue("requestId", "q9");
        }
        // Mode 1 ignores the login and builds its query from the three registry values in order.
        ScanResult result = FingerUploader.UploadFingerprint(1, "ignored");
        Xunit.Assert.Equal(410, result.Code);
        Xunit.Assert.Equal("/requestFinger?access_token=tok&receiptNo=r7&requestId=q9", Xunit.Assert.Single(service.Urls));
        AssertBothFilesArrived(0);
    }

    [Xunit.Fact]
    public void FailuresEndAsTheirOwnCodes() {
        // Mode 9 gives 103 without a request, the "null" reply gives 110, HTTP 500 gives 108
        // despite a "200" body, and a missing data1.dat gives 108 before any request, so only two
        // requests are recorded.
        Xunit.Assert.Equal(103, FingerUploader.UploadFingerprint(9, "bold").Code);
        Xunit.Assert.Equal(110, FingerUploader.UploadFingerprint(4, "bold").Code);
        service.Status = 500;
        service.Reply = "{\"code\":\"200\",\"message\":\"ok\"}";
        Xunit.Assert.Equal(108, FingerUploader.UploadFingerprint(4, "bold").Code);
        service.Status = 200;
        System.IO.File.Delete("data1.dat");
        Xunit.Assert.Equal(108, FingerUploader.UploadFingerprint(4, "bold").Code);
        Xunit.Assert.Equal(2, service.Urls.Count);
    }
}
