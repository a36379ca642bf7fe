/// <summary>
/// Wraps two native fingerprint libraries, adds an upload client, and provides conversion and
/// bitmap-writing helpers. FingerprintEngine exposes stdcall entry points of one engine library
/// along with size constants. Fs80Scanner drives a second scanner library. It polls a sensor on its
/// own thread and raises ImageReceived with a greyscale Bitmap whenever a finger is present.
/// FingerUploader posts two data files from the working directory to a configured service and turns
/// the JSON reply into a numeric code and message. ValueConverter parses loosely typed values,
/// returning defaults on failure, and BitmapSaver turns a raw 8-bit buffer into a bottom-up BMP
/// with a grey palette.
/// </summary>
internal class FingerprintEngine {
    /// <summary>
    /// ImageHeight and ImageWidth repeat ImageDimension, and ImagePixelCount equals their product:
    /// 310 × 310 = 96100.
    /// </summary>
    public const int ImageDimension = 310;
    public const int ImageHeight = 310;
    public const int ImageWidth = 310;
    public const int ImagePixelCount = 96100;
    public const int TemplateSize = 1144;
    public const int ModeOne = 1;
    public const int ModeTwo = 2;
    public const int ModeThree = 3;
    public const int ModeFour = 4;
    public const int ModeSix = 6;
    public const int ModeFive = 5;
    public const int ModeSeven = 7;
    public const int FlagOn = 1;
    public const int FlagOff = 0;
    /// <summary>
    /// Every import below binds by exact EntryPoint name with the StdCall convention, so the native
    /// library has to export these undecorated names.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "SetMsgMainHandle", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int SetMsgMainHandle(System.IntPtr handle);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "OpenDevice", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int OpenDevice(int port, int speed, int mode);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "LinkDevice", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int LinkDevice(uint password);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "CloseDevice", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int CloseDevice();
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "CaptureImage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern void CaptureImage();
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "CaptureTemplate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern void CaptureTemplate();
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "EnrollTemplate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern void EnrollTemplate();
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "GetWorkMsg", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int GetWorkMsg();
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "GetRetMsg", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int GetRetMsg();
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "ReleaseMsg", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int ReleaseMsg();
    /// <summary>
    /// The byte array is passed to native code, which fills it, and size goes in and comes back by
    /// reference. The caller therefore has to supply a buffer at least as large as the native side
    /// writes.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "GetTemplateByCap", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int GetTemplateByCap(byte[] template, ref int size);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "GetTemplateByEnl", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int GetTemplateByEnl(byte[] template, ref int size);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "GetBase64StrByCap", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int GetBase64StrByCap(int type, byte[] buffer);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "GetBase64StrByEnl", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int GetBase64StrByEnl(int type, byte[] buffer);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "CreateTemplate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int CreateTemplate(byte[] source, byte[] template);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "MatchTemplate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int MatchTemplate(byte[] first, byte[] second);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "MatchTemplateOne", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int MatchTemplateOne(byte[] first, byte[] second, int size);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "MatchBase64Str", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int MatchBase64Str(byte[] first, byte[] second, int size);
    /// <summary>
    /// GetImage follows the same buffer and reference-size pattern. For a full frame the buffer
    /// would need ImagePixelCount bytes if the engine writes one byte per pixel.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "GetImage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int GetImage(byte[] image, ref int size);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "SetImage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int SetImage(byte[] image, int size);
    [System.Runtime.InteropServices.DllImport("fpengine.dll", EntryPoint = "DrawImage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern int DrawImage(System.IntPtr hdc, int left, int top);
    public FingerprintEngine() {
    }
}
/// <summary>
/// Owns one native scanner handle and at most one capture thread. The handle stays open until
/// Dispose, and the capture loop reopens it on its own if it is zero.
/// </summary>
public class Fs80Scanner : IImageSource, System.IDisposable {
    /// <summary>
    /// IntPtr.Zero means closed. IsOpen and every native call below depend on this field.
    /// </summary>
    private System.IntPtr deviceHandle;
    /// <summary>
    /// Stays non-null from StartCapture until Dispose has waited for the loop to finish.
    /// </summary>
    private System.Threading.Thread captureThread;
    [System.Runtime.InteropServices.DllImport("ftrScanAPI.dll", EntryPoint = "ftrScanIsFingerPresent")]
    private static extern bool IsFingerPresent(System.IntPtr handle, out CaptureInfo info);
    [System.Runtime.InteropServices.DllImport("ftrScanAPI.dll", EntryPoint = "ftrScanOpenDevice")]
    private static extern System.IntPtr OpenScanDevice();
    [System.Runtime.InteropServices.DllImport("ftrScanAPI.dll", EntryPoint = "ftrScanCloseDevice")]
    private static extern void CloseScanDevice(System.IntPtr handle);
    [System.Runtime.InteropServices.DllImport("ftrScanAPI.dll", EntryPoint = "ftrScanSetDiodesStatus")]
    private static extern bool SetDiodesStatus(System.IntPtr handle, byte green, byte red);
    [System.Runtime.InteropServices.DllImport("ftrScanAPI.dll", EntryPoint = "ftrScanGetDiodesStatus")]
    private static extern bool GetDiodesStatus(System.IntPtr handle, out bool green, out bool red);
    [System.Runtime.InteropServices.DllImport("ftrScanAPI.dll", EntryPoint = "ftrScanGetImageSize")]
    private static extern bool GetImageSize(System.IntPtr handle, out ImageSize size);
    [System.Runtime.InteropServices.DllImport("ftrScanAPI.dll", EntryPoint = "ftrScanGetImage")]
    private static extern bool ReadImage(System.IntPtr handle, int dose, byte[] buffer);
    /// <summary>
    /// Set by Dispose to end CaptureLoop. The loop checks it every 500 ms.
    /// </summary>
    private System.Threading.AutoResetEvent stopEvent = new System.Threading.AutoResetEvent(false);
    /// <summary>
    /// Set by CaptureLoop as its last step, so Dispose can wait for the loop before closing the
    /// handle the loop uses.
    /// </summary>
    private System.Threading.AutoResetEvent stoppedEvent = new System.Threading.AutoResetEvent(false);
    /// <summary>
    /// Only opens when no handle is held, so repeated calls do not leak handles. It returns false
    /// when the native open gives back a zero handle.
    /// </summary>
    public bool Open() {
        if (!IsOpen) {
            deviceHandle = OpenScanDevice();
        }
        return IsOpen;
    }
    /// <summary>
    /// A call while capture runs does nothing, so Dispose has only one thread to stop.
    /// </summary>
    public void StartCapture() {
        if (captureThread != null) {
            return;
        }
        captureThread = new System.Threading.Thread(new System.Threading.ThreadStart(CaptureLoop));
        captureThread.Name = "FS80 Capture";
        // The thread is not marked as a background thread, so a running capture keeps the process
        // alive until Dispose stops it.
        captureThread.Start();
    }
    /// <summary>
    /// Open state is derived only from the handle. The setter has no effect.
    /// </summary>
    public bool IsOpen {
        get {
            return deviceHandle != System.IntPtr.Zero;
        }
        set {
        }
    }
    /// <summary>
    /// The loop has to be stopped first: closing the handle while CaptureLoop might still be
    /// reading from it would leave the thread using a closed handle.
    /// </summary>
    public void Dispose() {
        stopEvent.Set();
        if (captureThread != null) {
            stoppedEvent.WaitOne();
            captureThread = null;
        }
        if (IsOpen) {
            CloseScanDevice(deviceHandle);
            deviceHandle = System.IntPtr.Zero;
        }
    }
    /// <summary>
    /// Returns null when the device is closed or its size query fails. The return value of
    /// ReadImage is not checked, so a failed read still produces a bitmap from whatever the buffer
    /// holds.
    /// </summary>
    public System.Drawing.Bitmap CaptureBitmap() {
        if (!IsOpen) {
            return null;
        }
        ImageSize size;
        if (!GetImageSize(deviceHandle, out size)) {
            return null;
        }
        // The buffer is read row by row, Width bytes to a row.
        byte[] buffer = new byte[size.ByteCount];
        ReadImage(deviceHandle, 4, buffer);
        System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(size.Width, size.Height);
        for (int x = 0; x < size.Width; x++) {
            for (int y = 0; y < size.Height; y++) {
                // Each raw byte is inverted into an opaque grey. A raw 0 becomes 255 (white), and
                // a raw 200 becomes 55 (dark grey).
                int shade = 255 - buffer[y * size.Width + x];
                bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(shade, shade, shade));
            }
        }
        return bitmap;
    }
    /// <summary>
    /// Passes the native status through unchanged. If the native call fails, green and red hold
    /// whatever it left in them.
    /// </summary>
    public void GetDiodes(out bool green, out bool red) {
        GetDiodesStatus(deviceHandle, out green, out red);
    }
    /// <summary>
    /// Each flag maps to 255 or 0 in the byte the native call receives.
    /// </summary>
    public void SetDiodes(bool green, bool red) {
        SetDiodesStatus(deviceHandle, (byte)(green ? 255 : 0), (byte)(red ? 255 : 0));
    }
    /// <summary>
    /// The capture details are discarded, and only the native boolean is returned.
    /// </summary>
    public bool HasFingerOnSensor() {
        CaptureInfo info;
        return IsFingerPresent(deviceHandle, out info);
    }
    public event ImageReceivedHandler ImageReceived;
    /// <summary>
    /// Runs on captureThread. Each 500 ms wait that times out is one polling cycle, and a signalled
    /// stopEvent ends the loop. ImageReceived handlers therefore run on this thread, not the thread
    /// that subscribed.
    /// </summary>
    private void CaptureLoop() {
        while (!stopEvent.WaitOne(500)) {
            if (!IsOpen) {
                Open();
            }
            // A frame is read only when someone is subscribed, so no native image read happens
            // while there are no handlers.
            if (IsOpen && HasFingerOnSensor() && ImageReceived != null) {
                System.Drawing.Bitmap bitmap = CaptureBitmap();
                if (bitmap != null) {
                    ImageReceived(this, bitmap);
                }
            }
        }
        stoppedEvent.Set();
    }
}
/// <summary>
/// Holds five public fields and no logic.
/// </summary>
public class ScanRecord {
    public string Id;
    public string Data;
    public string Kind;
    public int Code;
    public string Note;
    public ScanRecord() {
    }
}
/// <summary>
/// Target of JSON deserialization in UploadFingerprint. Code arrives as a string and is converted
/// to a number there.
/// </summary>
public class AuthResponse {
    private string message;
    private string code;
    private string token;
    private string requestId;
    public string Message {
        get {
            return message;
        }
        set {
            message = value;
        }
    }
    public string Code {
        get {
            return code;
        }
        set {
            code = value;
        }
    }
    public string Token {
        get {
            return token;
        }
        set {
            token = value;
        }
    }
    public string RequestId {
        get {
            return requestId;
        }
        set {
            requestId = value;
        }
    }
}
/// <summary>
/// Builds a request URL from a mode number and posts two fixed files to it. It also appends text
/// lines to a log file in the working directory.
/// </summary>
public static class FingerUploader {
    /// <summary>
    /// Paths are concatenated directly onto this value, so a configured BaseUrl has to end with a
    /// slash.
    /// </summary>
    private static readonly string BaseUrl = System.Configuration.ConfigurationManager.AppSettings["BaseUrl"] ?? "https://fingerprint-service.example/";
    /// <summary>
    /// Returned with code 102 for each of the four registry failures in mode 1.
    /// </summary>
    private const string MissingRegistryMessage = "Дотоодын програмаас регистерт утга хадгалаагүй байна!";
    /// <summary>
    /// Uses the Cdecl convention, unlike the engine imports, and marshals value as a
    /// null-terminated ANSI string pointer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("fpauthemd.dll", EntryPoint = "doauth", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public static extern int DoAuth(int mode, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string value);
    /// <summary>
    /// Combines the caller's message with the exception's message, source and stack trace on
    /// indented lines, and logs them as one entry.
    /// </summary>
    public static void LogException(string message, System.Exception exception) {
        System.Text.StringBuilder text = new System.Text.StringBuilder();
        text.Append(message + "\n  Message: " + exception.Message);
        text.Append("\n  Source: " + exception.Source);
        text.Append("\n  StackTrace: " + exception.StackTrace);
        WriteLog(text);
    }
    public static void LogMessage(string message) {
        WriteLog(new System.Text.StringBuilder(message));
    }
    public static void WriteLog(System.Text.StringBuilder text) {
        // OpenOrCreate followed by a seek to the end makes each call append one timestamped line
        // to dorrezo.log in the current directory. Write errors are swallowed, so logging never
        // throws from here.
        using (System.IO.FileStream stream = new System.IO.FileStream("dorrezo.log", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write)) {
            System.IO.StreamWriter writer = null;
            try {
                writer = new System.IO.StreamWriter(stream);
                writer.BaseStream.Seek(0L, System.IO.SeekOrigin.End);
                string line = text == null ? null : text.ToString();
                // The timestamp uses the local clock, and a null builder logs just the timestamp
                // and separator.
                writer.WriteLine(System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + " : " + line);
            } catch (System.Exception) {
            } finally {
                if (writer != null) {
                    writer.Close();
                    writer.Dispose();
                }
                stream.Close();
            }
        }
    }
    /// <summary>
    /// Returns code 0 on an accepted upload, 102 or 103 for local parameter failures, 108 when any
    /// exception occurs, and 110 when the reply body is null. Other server codes are passed through
    /// unchanged. A code-200 reply is the only case that records lastUploadTime.
    /// </summary>
    public static ScanResult UploadFingerprint(int mode, string loginName) {
        // This changes the protocol for the whole process through ServicePointManager, not just
        // this request.
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        ScanResult result = default(ScanResult);
        try {
            // The wait is a full five seconds, not the remaining time. A call two seconds after a
            // success sleeps five more seconds.
            if (lastUploadTime.AddSeconds(5d) > System.DateTime.Now) {
                System.Threading.Thread.Sleep(ValueConverter.ToInt32(System.TimeSpan.FromSeconds(5d).TotalMilliseconds));
            }
            string url;
            switch (mode) {
            case 3:
                // loginName is appended without URL encoding, so characters such as & or spaces
                // change the query string.
                url = BaseUrl + "upload?loginname=" + loginName;
                break;
            case 2:
                url = BaseUrl + "uploadTooth?loginname=" + loginName;
                break;
            case 4:
                url = BaseUrl + "uploadFinger?loginname=" + loginName;
                break;
            case 1:
                // Mode 1 takes its query values from the current user's registry instead of
                // loginName. A missing key fails with 102 before any request is made.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\DORREZO")) {
                    if (key == null) {
                        result.Code = 102;
                        result.Message = MissingRegistryMessage;
                        return result;
                    }
                    // ToSafeString turns a missing value into "", so an absent value and an empty
                    // value both fail with 102.
                    string accessToken = ValueConverter.ToSafeString(key.GetValue("access_token"));
                    if (accessToken == "") {
                        result.Code = 102;
                        result.Message = MissingRegistryMessage;
                        return result;
                    }
                    string receiptNo = ValueConverter.ToSafeString(key.GetValue("receiptNo"));
                    if (receiptNo == "") {
                        result.Code = 102;
                        result.Message = MissingRegistryMessage;
                        return result;
                    }
                    string requestId = ValueConverter.ToSafeString(key.GetValue("requestId"));
                    if (requestId == "") {
                        result.Code = 102;
                        result.Message = MissingRegistryMessage;
                        return result;
                    }
                    url = BaseUrl + "requestFinger?access_token=" + accessToken + "&receiptNo=" + receiptNo + "&requestId=" + requestId;
                }
                break;
            // Any mode other than 1 to 4 returns 103 without a request.
            default:
                result.Code = 103;
                result.Message = "Параметер буруу.";
                return result;
            }
            using System.Net.Http.MultipartFormDataContent content = new System.Net.Http.MultipartFormDataContent();
            // Both files are read from the working directory, so a missing file throws and the
            // catch below returns 108.
            System.Net.Http.ByteArrayContent firstFile = new System.Net.Http.ByteArrayContent(System.IO.File.ReadAllBytes(System.IO.Directory.GetCurrentDirectory() + "/data.dat"));
            System.Net.Http.ByteArrayContent secondFile = new System.Net.Http.ByteArrayContent(System.IO.File.ReadAllBytes(System.IO.Directory.GetCurrentDirectory() + "/data1.dat"));
            // Each part's own Content-Type header is set to multipart/form-data, and the parts go
            // under the form names file and file1.
            firstFile.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data");
            secondFile.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data");
            content.Add(firstFile, "file", "data.dat");
            content.Add(secondFile, "file1", "data1.dat");
            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            using System.Net.Http.HttpResponseMessage response = client.PostAsync(url, content).Result;
            // A non-success HTTP status throws here and leads to the 108 result.
            response.EnsureSuccessStatusCode();
            // DeserializeObject returns null for an empty or "null" body, which leads to the 110
            // branch.
            AuthResponse reply = (AuthResponse)Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result, typeof(AuthResponse));
            if (reply != null) {
                // ValueConverter.ToInt32 parses the string reply code. "200" becomes 200, while a
                // missing or non-numeric Code becomes 0 and keeps the server's message.
                result.Code = ValueConverter.ToInt32(reply.Code);
                result.Message = reply.Message;
                // Only 200 is rewritten to 0 with a fixed message and starts the five-second
                // throttle window.
                if (result.Code == 200) {
                    result.Code = 0;
                    result.Message = "Баталгаажуулах хүсэлтийг илгээлээ.";
                    lastUploadTime = System.DateTime.Now;
                }
            } else {
                result.Code = 110;
                result.Message = "Буруу хариу";
            }
        } catch (System.Exception ex) {
            string body = "";
            System.Net.WebException webException = ex as System.Net.WebException;
            // The body is read only when the caught exception is itself a WebException with a
            // protocol-error status. Otherwise body stays empty.
            if (webException != null && webException.Status == System.Net.WebExceptionStatus.ProtocolError) {
                using (System.IO.Stream stream = webException.Response.GetResponseStream()) {
                    body = new System.IO.StreamReader(stream).ReadToEnd();
                }
            }
            result.Code = 108;
            result.Message = "Баталгаажуулалт шалгалт: Алдаа, " + ex.Message + " " + body;
            return result;
        }
        return result;
    }
    /// <summary>
    /// Initialized one day in the past, so the first upload in a process never waits.
    /// </summary>
    private static System.DateTime lastUploadTime = System.DateTime.Now.AddDays(-1d);
}
/// <summary>
/// Each method converts a loosely typed value and returns a fixed default when the input is null,
/// DBNull or unparsable, instead of throwing.
/// </summary>
public class ValueConverter {
    /// <summary>
    /// Null and DBNull map to a space. Other values go to Convert.ToChar, which can throw, for
    /// example on strings longer than one character.
    /// </summary>
    public static char ToChar(object value) {
        if (System.Convert.IsDBNull(value) || value == null) {
            return System.Convert.ToChar(" ");
        }
        return System.Convert.ToChar(value);
    }
    public static byte ToByte(object value) {
        return (byte)ToDouble(value);
    }
    /// <summary>
    /// Parses as decimal, then truncates toward zero, so "12.9" gives 12. A value outside the int
    /// range throws OverflowException on the cast.
    /// </summary>
    public static int ToInt32(object value) {
        return (int)ToDecimal(value);
    }
    /// <summary>
    /// NumberStyles.Number accepts thousands separators, so "1,000" gives 1000. A nonzero fraction
    /// such as "12.5" fails to parse and gives 0.
    /// </summary>
    public static short ToInt16(object value) {
        if (value is short) {
            return (short)value;
        }
        if (value is bool) {
            if ((bool)value) {
                return 1;
            }
            return 0;
        }
        short result;
        short.TryParse(System.Convert.ToString(value), System.Globalization.NumberStyles.Number, null, out result);
        return result;
    }
    /// <summary>
    /// Uses decimal.TryParse's default style and the current culture. Null, DBNull, empty text and
    /// unparsable text all give zero.
    /// </summary>
    public static decimal ToDecimalSafe(object value) {
        decimal result;
        if (System.Convert.IsDBNull(value)) {
            return decimal.Zero;
        }
        if (value == null) {
            return decimal.Zero;
        }
        if (string.IsNullOrEmpty(System.Convert.ToString(value))) {
            return decimal.Zero;
        }
        if (decimal.TryParse(ToSafeString(value), out result)) {
            return result;
        }
        return decimal.Zero;
    }
    /// <summary>
    /// Float style allows a sign, a decimal point and an exponent but no thousands separators, so
    /// "1,000" gives 0.
    /// </summary>
    public static float ToSingle(object value) {
        if (value is float) {
            return (float)value;
        }
        if (value is bool) {
            if ((bool)value) {
                return 1f;
            }
            return 0f;
        }
        float result;
        float.TryParse(System.Convert.ToString(value), System.Globalization.NumberStyles.Float, null, out result);
        return result;
    }
    /// <summary>
    /// Behaves the same as ToSingle for every input.
    /// </summary>
    public static float ToSingleSafe(object value) {
        if (value is float) {
            return (float)value;
        }
        if (value is bool) {
            if ((bool)value) {
                return 1f;
            }
            return 0f;
        }
        float result;
        float.TryParse(System.Convert.ToString(value), System.Globalization.NumberStyles.Float, null, out result);
        return result;
    }
    /// <summary>
    /// Doubles pass through and booleans give 1 or 0. Other values parse with Float style under the
    /// current culture and give 0 on failure.
    /// </summary>
    public static double ToDouble(object value) {
        if (value is double) {
            return (double)value;
        }
        if (value is bool) {
            if ((bool)value) {
                return 1d;
            }
            return 0d;
        }
        double result;
        double.TryParse(System.Convert.ToString(value), System.Globalization.NumberStyles.Float, null, out result);
        return result;
    }
    /// <summary>
    /// Same decimal path as ToInt32, with the wider long range before overflow.
    /// </summary>
    public static long ToInt64(object value) {
        return (long)ToDecimal(value);
    }
    /// <summary>
    /// NumberStyles.Any also accepts currency symbols, thousands separators and parentheses, so
    /// "(5)" parses as -5.
    /// </summary>
    public static decimal ToDecimal(object value) {
        if (value is decimal) {
            return (decimal)value;
        }
        if (value is bool) {
            return (bool)value ? 1 : 0;
        }
        decimal result;
        decimal.TryParse(System.Convert.ToString(value), System.Globalization.NumberStyles.Any, null, out result);
        return result;
    }
    /// <summary>
    /// Null and DBNull become "". Other values are passed to Convert.ToString, which uses the
    /// current culture.
    /// </summary>
    public static string ToSafeString(object value) {
        if (value == null) {
            return "";
        }
        if (System.Convert.IsDBNull(value)) {
            return "";
        }
        return System.Convert.ToString(value);
    }
    /// <summary>
    /// Every "T" is replaced by a space first, so ISO-style text with T between date and time
    /// matches the yyyy-M-d HH:mm:ss pattern. No match returns DateTime.MinValue.
    /// </summary>
    public static System.DateTime ToDateTimeFlexible(object value) {
        if (value is System.DateTime) {
            return (System.DateTime)value;
        }
        System.DateTime result;
        System.DateTime.TryParseExact(System.Convert.ToString(value).Replace("T", " "), new string[]{"G", "yyyyMMdd HH:mm:ss", "yyyy/M/d HH:mm:ss", "yyyy-M-d HH:mm:ss", "yyyy.M.d HH:mm:ss", "yyyyMMdd", "yyyy/M/d", "yyyy-M-d", "yyyy.M.d"}, null, System.Globalization.DateTimeStyles.None, out result);
        return result;
    }
    /// <summary>
    /// Same patterns without the T replacement, so T-separated text fails and returns
    /// DateTime.MinValue.
    /// </summary>
    public static System.DateTime ToDateTimeExact(object value) {
        if (value is System.DateTime) {
            return (System.DateTime)value;
        }
        System.DateTime result;
        System.DateTime.TryParseExact(System.Convert.ToString(value), new string[]{"G", "yyyyMMdd HH:mm:ss", "yyyy/M/d HH:mm:ss", "yyyy-M-d HH:mm:ss", "yyyy.M.d HH:mm:ss", "yyyyMMdd", "yyyy/M/d", "yyyy-M-d", "yyyy.M.d"}, null, System.Globalization.DateTimeStyles.None, out result);
        return result;
    }
}
/// <summary>
/// Builds uncompressed 8-bit BMP data: a 14-byte file header, a 40-byte info header, 256 grey
/// palette entries, then bottom-up rows padded to four bytes.
/// </summary>
public class BitmapSaver {
    /// <summary>
    /// Flips rows vertically: target row r gets source row height-1-r. With width 3 and height 2,
    /// target[0..2] comes from source[3..5] and target[3..5] from source[0..2]. An index error is
    /// swallowed and leaves target partly filled.
    /// </summary>
    public static void ReorderRows(byte[] source, int width, int height, ref byte[] target) {
        int total = width * height;
        try {
            for (int rowStart = 0; rowStart < total; rowStart += width) {
                for (int column = 0; column < width; column++) {
                    target[rowStart + column] = source[total - rowStart - width + column];
                }
            }
        } catch (System.Exception) {
        }
    }
    /// <summary>
    /// Marshals a struct to its in-memory bytes. BitmapFileHeader occupies 16 bytes because two
    /// padding bytes follow Type, so for size 14 bytes 2 and 3 are dropped to give the packed
    /// 14-byte BMP file header.
    /// </summary>
    public static byte[] StructToBytes(object structure, int size) {
        int length = System.Runtime.InteropServices.Marshal.SizeOf(structure);
        byte[] bytes = new byte[length];
        try {
            System.IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(length);
            System.Runtime.InteropServices.Marshal.StructureToPtr(structure, buffer, false);
            System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, length);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            if (size == 14) {
                byte[] packed = new byte[size];
                int target = 0;
                for (int index = 0; index < length; index++) {
                    if (index != 2 && index != 3) {
                        packed[target] = bytes[index];
                        target++;
                    }
                }
                return packed;
            }
            return bytes;
        } catch (System.Exception) {
            return bytes;
        }
    }
    /// <summary>
    /// Writes a complete 8-bit greyscale bitmap into the caller's stream at its current position.
    /// Any exception stops writing and reaches the caller, and can leave a truncated image in the
    /// stream.
    /// </summary>
    public static void WriteBmpToStream(byte[] image, int width, int height, ref System.IO.MemoryStream stream) {
        // rows is twice the pixel count, but only the first width × height bytes are filled and
        // written.
        ushort bitCount = 8;
        int paletteSize = 256;
        byte[] rows = new byte[width * height * 2];
        try {
            BitmapSaver.BitmapFileHeader fileHeader = default(BitmapSaver.BitmapFileHeader);
            BitmapSaver.BitmapInfoHeader infoHeader = default(BitmapSaver.BitmapInfoHeader);
            BitmapSaver.PaletteEntry[] palette = new BitmapSaver.PaletteEntry[paletteSize];
            // Rounds the row length up to a multiple of four, so a width of 310 gives a stride of
            // 312 and two pad bytes per row.
            int stride = (width + 3) / 4 * 4;
            infoHeader.HeaderSize = System.Runtime.InteropServices.Marshal.SizeOf(infoHeader);
            infoHeader.Width = width;
            infoHeader.Height = height;
            infoHeader.Planes = 1;
            infoHeader.BitCount = bitCount;
            infoHeader.Compression = 0;
            infoHeader.ImageSize = 0;
            infoHeader.XPelsPerMeter = 0;
            infoHeader.YPelsPerMeter = 0;
            infoHeader.ColorsUsed = paletteSize;
            infoHeader.ColorsImportant = paletteSize;
            int infoSize = System.Runtime.InteropServices.Marshal.SizeOf(infoHeader);
            // 19778 is 0x4D42, which little-endian writes as the bytes 'B','M' that start a BMP
            // file.
            fileHeader.Type = 19778;
            // The offset is 14 + 40 + 256 × 4 = 1078 bytes. It points past both headers and the
            // palette to the pixel rows.
            fileHeader.OffsetBits = 14 + infoSize + infoHeader.ColorsUsed * 4;
            // With a stride already aligned, the rounding term equals stride, so a 310 × 310 image
            // gives 1078 + 312 × 310 = 97798 bytes.
            fileHeader.FileSize = fileHeader.OffsetBits + (stride * infoHeader.BitCount + 31) / 32 * 4 * infoHeader.Height;
            fileHeader.Reserved1 = 0;
            fileHeader.Reserved2 = 0;
            stream.Write(StructToBytes(fileHeader, 14), 0, 14);
            stream.Write(StructToBytes(infoHeader, infoSize), 0, infoSize);
            for (int index = 0; index < paletteSize; index++) {
                palette[index].Blue = (byte)index;
                palette[index].Green = (byte)index;
                palette[index].Red = (byte)index;
                palette[index].Reserved = 0;
                int entrySize = System.Runtime.InteropServices.Marshal.SizeOf(palette[index]);
                stream.Write(StructToBytes(palette[index], entrySize), 0, entrySize);
            }
            ReorderRows(image, width, height, ref rows);
            for (int row = 0; row < height; row++) {
                // Pad bytes are copied from the start of rows instead of being zeroed. Readers
                // skip them, so their values do not affect the image.
                stream.Write(rows, row * width, width);
                if (stride - width > 0) {
                    stream.Write(rows, 0, stride - width);
                }
            }
        } catch (System.Exception) {
            throw;
        }
    }
    /// <summary>
    /// Same layout as WriteBmpToStream, but it writes to finger.bmp in the current directory and
    /// overwrites any earlier file. A failure part way leaves a partial file and reaches the
    /// caller.
    /// </summary>
    public static void SaveBmp(byte[] image, int width, int height) {
        ushort bitCount = 8;
        int paletteSize = 256;
        // Unlike WriteBmpToStream, rows here is exactly the pixel count, which is what ReorderRows
        // fills.
        byte[] rows = new byte[width * height];
        try {
            BitmapSaver.BitmapFileHeader fileHeader = default(BitmapSaver.BitmapFileHeader);
            BitmapSaver.BitmapInfoHeader infoHeader = default(BitmapSaver.BitmapInfoHeader);
            BitmapSaver.PaletteEntry[] palette = new BitmapSaver.PaletteEntry[paletteSize];
            int stride = (width + 3) / 4 * 4;
            infoHeader.HeaderSize = System.Runtime.InteropServices.Marshal.SizeOf(infoHeader);
            infoHeader.Width = width;
            infoHeader.Height = height;
            infoHeader.Planes = 1;
            infoHeader.BitCount = bitCount;
            infoHeader.Compression = 0;
            infoHeader.ImageSize = 0;
            infoHeader.XPelsPerMeter = 0;
            infoHeader.YPelsPerMeter = 0;
            infoHeader.ColorsUsed = paletteSize;
            infoHeader.ColorsImportant = paletteSize;
            int infoSize = System.Runtime.InteropServices.Marshal.SizeOf(infoHeader);
            fileHeader.Type = 19778;
            fileHeader.OffsetBits = 14 + infoSize + infoHeader.ColorsUsed * 4;
            fileHeader.FileSize = fileHeader.OffsetBits + (stride * infoHeader.BitCount + 31) / 32 * 4 * infoHeader.Height;
            fileHeader.Reserved1 = 0;
            fileHeader.Reserved2 = 0;
            using System.IO.Stream file = System.IO.File.Open("finger.bmp", System.IO.FileMode.Create, System.IO.FileAccess.Write);
            using System.IO.BinaryWriter writer = new System.IO.BinaryWriter(file);
            // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the output
            // matches the stream version byte for byte.
            writer.Write(StructToBytes(fileHeader, 14));
            writer.Write(StructToBytes(infoHeader, infoSize));
            for (int index = 0; index < paletteSize; index++) {
                palette[index].Blue = (byte)index;
                palette[index].Green = (byte)index;
                palette[index].Red = (byte)index;
                palette[index].Reserved = 0;
                writer.Write(StructToBytes(palette[index], System.Runtime.InteropServices.Marshal.SizeOf(palette[index])));
            }
            ReorderRows(image, width, height, ref rows);
            for (int row = 0; row < height; row++) {
                writer.Write(rows, row * width, width);
                if (stride - width > 0) {
                    writer.Write(rows, 0, stride - width);
                }
            }
            // The file is closed before the writer. An exception before this point closes both
            // as it leaves the try block.
            file.Close();
            writer.Close();
        } catch (System.Exception) {
            throw;
        }
    }
    /// <summary>
    /// The fields follow the BMP file header order. Marshal.SizeOf includes padding after Type,
    /// which StructToBytes removes when asked for 14 bytes.
    /// </summary>
    public struct BitmapFileHeader {
        public ushort Type;
        public int FileSize;
        public ushort Reserved1;
        public ushort Reserved2;
        public int OffsetBits;
    }
    /// <summary>
    /// Byte order is blue, green, red, reserved, as a BMP palette entry expects. Each entry is 4
    /// bytes.
    /// </summary>
    public struct PaletteEntry {
        public byte Blue;
        public byte Green;
        public byte Red;
        public byte Reserved;
    }
    /// <summary>
    /// Fields follow the BMP info header layout and total 40 bytes with no padding. HeaderSize is
    /// set from Marshal.SizeOf, so adding a field changes every offset computed from it.
    /// </summary>
    public struct BitmapInfoHeader {
        public int HeaderSize;
        public int Width;
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ColorsUsed;
        public int ColorsImportant;
    }
}
