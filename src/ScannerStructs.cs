/// <summary>
/// Filled by ftrScanGetImageSize.
/// </summary>
public struct ImageSize {
    public int Width;
    public int Height;
    public int ByteCount;
}
/// <summary>
/// Filled by ftrScanIsFingerPresent with the size of the image on the sensor.
/// </summary>
public struct CaptureInfo {
    public int Width;
    public int Height;
}
