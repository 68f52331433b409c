/*
 * Recognizes a few common image formats from their first three bytes, returning true only when
 * those bytes match one of the leading patterns listed below.
 */
namespace BelreRen.Extensions
{
    public static class ImageEx
    {
        /// <summary>
        /// The bytes must be passed in file order; b3 is ignored for BMP and for the 0xFF, 0xD9
        /// pair, so 66, 77, 0 returns true.
        /// </summary>
        public static bool IsKnownImage(byte b1, byte b2, byte b3)
        {
            switch (b1)
            {
                case 66: // 0x42 BMP
                    if (b2 == 77) return true;  // 0x4D M
                    break;
                case 137: // 0x89 PNG
                    if (b2 == 80 && b3 == 78) return true; // 0x50 P  0x4E N
                    break;
                case 255: // 0xFF JPG, JPEG, JPE
                    if (b2 == 217) return true;            // 0xD9
                    if (b2 == 216 && b3 == 255) return true; // 0xD8 and 0xFF
                    break;
                case 71: // GIF
                    if (b2 == 73 && b3 == 70) return true; // 0x49 I 0x46 F
                    break;
                case 73: // TIFF
                    if (b2 == 73 && b3 == 42) return true; // 0x49 I 0x2A
                    break;
                case 77: // TIFF
                    if (b2 == 77 && (b3 == 0 || b3 == 42)) return true; // 0x4D M 0x00 or 0x2A
                    break;
            }
            return false;
        }
    }
}
