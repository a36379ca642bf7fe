/// <summary>
/// Drives Fs80Scanner from a 4×3 PGM image file that the FS80_IMAGE environment variable names, in
/// place of a device. The constructor writes the file and sets the variable, and Dispose clears
/// both, so each test starts with the file present. The tests check that captures come back
/// inverted, that the capture loop raises ImageReceived until it is disposed, that the diodes keep
/// their setting, and that Open fails when the variable is unset.
/// </summary>
public class ScannerTests : System.IDisposable {
    private readonly string imagePath = System.IO.Path.GetTempFileName();
    private readonly byte[] pixels = new byte[] { 0, 10, 20, 30, 40, 250, 255, 100, 128, 1, 2, 3 };

    public ScannerTests() {
        // The P5 header gives a binary greymap of width 4, height 3 and maximum 255, followed by
        // 12 raw bytes row by row.
        byte[] header = System.Text.Encoding.ASCII.GetBytes("P5\n4 3\n255\n");
        byte[] file = new byte[header.Length + pixels.Length];
        header.CopyTo(file, 0);
        pixels.CopyTo(file, header.Length);
        System.IO.File.WriteAllBytes(imagePath, file);
        System.Environment.SetEnvironmentVariable("FS80_IMAGE", imagePath);
    }

    public void Dispose() {
        System.Environment.SetEnvironmentVariable("FS80_IMAGE", null);
        System.IO.File.Delete(imagePath);
    }

    private void AssertInverted(System.Drawing.Bitmap bitmap) {
        Xunit.Assert.Equal(4, bitmap.Width);
        Xunit.Assert.Equal(3, bitmap.Height);
        for (int y = 0; y < 3; y++) {
            for (int x = 0; x < 4; x++) {
                // For example, (x=1, y=1) is index 5 with value 250, so green must be 5.
                Xunit.Assert.Equal(255 - pixels[y * 4 + x], bitmap.GetPixel(x, y).G);
            }
        }
    }

    [Xunit.Fact]
    public void CapturesOneInvertedImage() {
        using (Fs80Scanner scanner = new Fs80Scanner()) {
            Xunit.Assert.True(scanner.Open());
            Xunit.Assert.True(scanner.HasFingerOnSensor());
            AssertInverted(scanner.CaptureBitmap());
            // Once the file is deleted the next capture returns null, so the image is read again
            // on each capture.
            System.IO.File.Delete(imagePath);
            Xunit.Assert.Null(scanner.CaptureBitmap());
        }
    }

    [Xunit.Fact]
    public void CaptureLoopRaisesImagesUntilDisposed() {
        Fs80Scanner scanner = new Fs80Scanner();
        int count = 0;
        System.Drawing.Bitmap first = null;
        System.Threading.ManualResetEvent received = new System.Threading.ManualResetEvent(false);
        scanner.ImageReceived += delegate(object sender, System.Drawing.Bitmap image) {
            // CompareExchange keeps only the first image, even if the loop raises more before the
            // assertion runs.
            System.Threading.Interlocked.CompareExchange(ref first, image, null);
            System.Threading.Interlocked.Increment(ref count);
            received.Set();
        };
        Xunit.Assert.True(scanner.Open());
        scanner.StartCapture();
        Xunit.Assert.True(received.WaitOne(5000));
        AssertInverted(first);
        // Dispose runs twice from other threads, each within 5 seconds, so a second call and a
        // call from outside the capture loop both have to return.
        for (int call = 0; call < 2; call++) {
            System.Threading.Thread disposer = new System.Threading.Thread(scanner.Dispose);
            disposer.IsBackground = true;
            disposer.Start();
            Xunit.Assert.True(disposer.Join(5000));
        }
        Xunit.Assert.False(scanner.IsOpen);
        int afterDispose = count;
        // The count stays unchanged through 1.2 seconds, which shows that no image was raised
        // after Dispose.
        System.Threading.Thread.Sleep(1200);
        Xunit.Assert.Equal(afterDispose, count);
    }

    [Xunit.Fact]
    public void KeepsTheDiodesThatWereSet() {
        using (Fs80Scanner scanner = new Fs80Scanner()) {
            Xunit.Assert.True(scanner.Open());
            bool green;
            bool red;
            scanner.SetDiodes(true, false);
            scanner.GetDiodes(out green, out red);
            Xunit.Assert.True(green);
            Xunit.Assert.False(red);
        }
    }

    [Xunit.Fact]
    public void WithoutAScannerOpenFailsAndNothingIsCaptured() {
        // Clearing the variable before the scanner is built makes Open report that no scanner was
        // found.
        System.Environment.SetEnvironmentVariable("FS80_IMAGE", null);
        using (Fs80Scanner scanner = new Fs80Scanner()) {
            Xunit.Assert.False(scanner.Open());
            Xunit.Assert.Null(scanner.CaptureBitmap());
        }
    }
}
