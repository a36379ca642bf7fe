public delegate void ImageReceivedHandler(object sender, System.Drawing.Bitmap image);
/// <summary>
/// A device that delivers images through ImageReceived once capture has started.
/// </summary>
public interface IImageSource {
    event ImageReceivedHandler ImageReceived;
    bool Open();
    void StartCapture();
    bool IsOpen { get; set; }
}
