/*
 * Keeps a browser-style back and forward history as a list plus a cursor index. Moving past either
 * end returns default(T) and leaves the cursor where it was.
 */
using System.Collections.Generic;

namespace PlasticGui
{
    public class NavigationList<T>
    {
        public bool CanNavigate()
        {
            return CanNavigateBack() || CanNavigateForward();
        }

        public bool CanNavigateBack()
        {
            return mCurrent > 0;
        }

        public bool CanNavigateForward()
        {
            return mCurrent < mNavigationList.Count - 1;
        }

        public void Clear()
        {
            mNavigationList.Clear();
            mCurrent = 0;
        }

        public T NavigateBack()
        {
            if (mCurrent == 0) return default(T);

            mCurrent--;
            return mNavigationList[mCurrent];
        }

        public T NavigateForward()
        {
            if (mCurrent >= mNavigationList.Count - 1) return default(T);

            mCurrent++;
            return mNavigationList[mCurrent];
        }

        /// <summary>
        /// With A, B, C held and the cursor on A, AddHistory(D) drops B and C, leaving A, D with
        /// the cursor on D.
        /// </summary>
        public void AddHistory(T value)
        {
            // Erase items from current -> end
            if (mCurrent < mNavigationList.Count - 1)
                mNavigationList.RemoveRange(mCurrent + 1, mNavigationList.Count - 1 - mCurrent);

            mNavigationList.Add(value);
            mCurrent = mNavigationList.Count - 1;
        }

        List<T> mNavigationList = new List<T>();
        /// <summary>
        /// On an empty list the cursor stays 0, and both CanNavigate checks are false.
        /// </summary>
        int mCurrent = 0;
    }
}
