/// <summary>
/// Example.exe MODE LOGIN: takes two images from the scanner, writes them as data.dat and
/// data1.dat (the first also as finger.bmp) and uploads them in the given mode.
/// </summary>
public static class Program {
    public static int Main(string[] args) {
        // ToInt32 drops a fraction and gives 0 for text it cannot read, so "3.9" selects mode 3
        // and "abc" selects mode 0.
        int mode = ValueConverter.ToInt32(args[0]);
        string login = args[1];
        System.Collections.Generic.List<System.Drawing.Bitmap> images = new System.Collections.Generic.List<System.Drawing.Bitmap>();
        // The handler below sets this once two images are held, and Main blocks on it before it
        // reads the list.
        System.Threading.ManualResetEvent taken = new System.Threading.ManualResetEvent(false);
        Fs80Scanner scanner = new Fs80Scanner();
        if (!scanner.Open()) {
            System.Console.WriteLine("No scanner found.");
            return 1;
        }
        scanner.SetDiodes(true, false);
        scanner.ImageReceived += delegate(object sender, System.Drawing.Bitmap image) {
            lock (images) {
                // Images after the second are dropped, and setting an already-set ManualResetEvent
                // again changes nothing.
                if (images.Count < 2) {
                    images.Add(image);
                }
                if (images.Count == 2) {
                    taken.Set();
                }
            }
        };
        scanner.StartCapture();
        taken.WaitOne();
        // Capture must stop here, because the files below are written from exactly two images.
        scanner.Dispose();
        string[] files = new string[] { "data.dat", "data1.dat" };
        for (int index = 0; index < 2; index++) {
            System.Drawing.Bitmap image = images[index];
            byte[] grey = new byte[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++) {
                for (int x = 0; x < image.Width; x++) {
                    // Only the red channel is kept, one byte per pixel, row by row: in a
                    // 4-pixel-wide image, (x=1, y=2) goes to index 9.
                    grey[y * image.Width + x] = image.GetPixel(x, y).R;
                }
            }
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            BitmapSaver.WriteBmpToStream(grey, image.Width, image.Height, ref stream);
            // The uploader reads data.dat and data1.dat from the working folder, so these names
            // must not change.
            System.IO.File.WriteAllBytes(files[index], stream.ToArray());
            if (index == 0) {
                BitmapSaver.SaveBmp(grey, image.Width, image.Height);
            }
        }
        System.Console.WriteLine("DoAuth: " + FingerUploader.DoAuth(mode, login));
        // Failures come back as ScanResult codes rather than exceptions, and Main returns 0
        // whatever the code is.
        ScanResult result = FingerUploader.UploadFingerprint(mode, login);
        System.Console.WriteLine("Upload code " + result.Code + ": " + result.Message);
        FingerUploader.LogMessage("Upload code " + result.Code + ": " + result.Message);
        return 0;
    }
}
