/// <summary>
/// Writes a 5×3 grey ramp with WriteBmpToStream, reads it back through System.Drawing, then checks
/// that SaveBmp writes identical bytes to finger.bmp.
/// </summary>
public class BitmapSaverTests {
    [Xunit.Fact]
    public void WritesAnUprightGreyBmpIntoTheStreamAndIntoFingerBmp() {
        int width = 5;
        int height = 3;
        byte[] image = new byte[width * height];
        for (int index = 0; index < image.Length; index++) {
            // The pixels run 0, 17, …, 238, all different and all within a byte.
            image[index] = (byte)(index * 17);
        }
        System.IO.MemoryStream stream = new System.IO.MemoryStream();
        BitmapSaver.WriteBmpToStream(image, width, height, ref stream);
        // 1078 is the 54-byte header plus a 1024-byte 256-colour palette, and each 5-byte row is
        // padded to 8 bytes, so the length is 1102.
        Xunit.Assert.Equal(1078 + 8 * height, (int)stream.Length);
        stream.Position = 0;
        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream)) {
            Xunit.Assert.Equal(width, bitmap.Width);
            Xunit.Assert.Equal(height, bitmap.Height);
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    System.Drawing.Color color = bitmap.GetPixel(x, y);
                    // Equal red and blue show a grey palette, and matching by y shows that rows
                    // come back upright.
                    Xunit.Assert.Equal(image[y * width + x], color.R);
                    Xunit.Assert.Equal(color.R, color.B);
                }
            }
        }
        BitmapSaver.SaveBmp(image, width, height);
        Xunit.Assert.Equal(stream.ToArray(), System.IO.File.ReadAllBytes("finger.bmp"));
    }
}
