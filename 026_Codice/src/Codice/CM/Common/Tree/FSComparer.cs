/*
 * Process-wide holder for an INameComparer that decides whether two names are the same. Get
 * creates the single instance on first use. Until Init is called, IsSameName compares names with
 * ordinary string equality.
 */
namespace Codice.CM.Common.Tree
{

    public class FSComparer
    {
        public void Init(INameComparer nameComparer)
        {
            mNameComparer = nameComparer;
        }

        public static FSComparer Get()
        {
            if (mInstance == null)
                mInstance = new FSComparer();

            return mInstance;
        }

        public bool IsSameName(string nameA, string nameB)
        {
            if (mNameComparer == null)
                return (nameA == nameB);

            return mNameComparer.IsSameName(nameA, nameB);
        }

        INameComparer mNameComparer = null;
        static FSComparer mInstance = null;
    }
}
