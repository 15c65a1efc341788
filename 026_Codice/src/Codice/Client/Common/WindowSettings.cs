/*
 * Holds a window's maximized flag, its size and its screen position as plain read-write properties
 * over private fields; nothing is validated, so any int, including zero or negative values, is
 * stored and returned unchanged.
 */
namespace Codice.Client.Common
{
    public class WindowSettings
    {
        public bool Maximized
        {
            get { return mMaximized; }
            set { mMaximized = value; }
        }

        public int Width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public int Height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public int LocationX
        {
            get { return mLocationX; }
            set { mLocationX = value; }
        }

        public int LocationY
        {
            get { return mLocationY; }
            set { mLocationY = value; }
        }

        bool mMaximized;
        int mWidth;
        int mHeight;
        int mLocationX;
        int mLocationY;
    }
}
