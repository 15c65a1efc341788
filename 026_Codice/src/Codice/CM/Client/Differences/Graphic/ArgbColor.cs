/*
 * Immutable colour value with alpha, red, green and blue kept as separate ints. It is built either
 * from four components or by unpacking one packed 32-bit ARGB integer, and it compares by value
 * over all four components.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public class ArgbColor
    {
        public int A
        {
            get { return mAlpha; }
        }

        public int R
        {
            get { return mRed; }
        }

        public int G
        {
            get { return mGreen; }
        }

        public int B
        {
            get { return mBlue; }
        }

        public ArgbColor(int alpha, int red, int green, int blue)
        {
            mAlpha = alpha;
            mRed = red;
            mGreen = green;
            mBlue = blue;
        }

        /// <summary>
        /// Alpha sits in the top byte, then red, green and blue. Each shift brings one byte down,
        /// and the 255 mask drops everything above it, including sign bits from shifting a negative
        /// int. Example: 0x12345678 gives A=0x12, R=0x34, G=0x56, B=0x78.
        /// </summary>
        public static ArgbColor GetColor(int argb)
        {
            const int MASK_ANDER = 255;
            int a = MASK_ANDER & (argb >> BYTE_SIZE_IN_BIT_COUNT_X3);
            int r = MASK_ANDER & (argb >> BYTE_SIZE_IN_BIT_COUNT_X2);
            int g = MASK_ANDER & (argb >> BYTE_SIZE_IN_BIT_COUNT_X1);
            int b = MASK_ANDER & (argb);
            return new ArgbColor(a, r, g, b);
        }

        /// <summary>
        /// Multiply-and-xor with 397 mixes the components in order, so colours that Equals treats
        /// as equal always hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            int result = A.GetHashCode();
            result = (result * 397) ^ R.GetHashCode();
            result = (result * 397) ^ G.GetHashCode();
            result = (result * 397) ^ B.GetHashCode();
            return result;
        }

        public override bool Equals(object obj)
        {
            var item = obj as ArgbColor;
            if (item == null)
                return false;
            return A == item.A && R == item.R && G == item.G && B == item.B;
        }

        int mAlpha;
        int mRed;
        int mGreen;
        int mBlue;

        const int BYTE_SIZE_IN_BIT_COUNT_X1 = 8;
        const int BYTE_SIZE_IN_BIT_COUNT_X2 = 16;
        const int BYTE_SIZE_IN_BIT_COUNT_X3 = 24;
    }
}
