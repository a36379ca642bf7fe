/// <summary>
/// Filled by ftrScanGetImageSize: Red is the width, Green the height and Blue the byte count.
/// </summary>
public struct Rgb {
    public int Red;
    public int Green;
    public int Blue;
}
/// <summary>
/// Filled by ftrScanIsFingerPresent with the size of the image on the sensor.
/// </summary>
public struct CaptureInfo {
    public int Width;
    public int Height;
}
