/*
 * One difference between a base sequence and a compare sequence: a position in each, the old and
 * new element data, a DifferenceType, and an optional nested DiffCollection. Three constructors
 * fix the type by their argument list. The Removed one takes a base position and old data, the
 * Added one a base position, compare position and new data, and the Replaced one takes both data
 * values. The five-argument constructor picks the type explicitly. -1 marks a missing compare
 * position, which ToString and FileDiffAssert both rely on.
 */
using System;
using System.Text;

namespace Codice.CM.Client.Differences
{
    /// <summary>
    /// Serialization covers every field, including the nested DiffCollection and the untyped data
    /// objects, so whatever is stored there must itself be serializable.
    /// </summary>
    [Serializable]
    public class ItemDiff
    {
        public int BasePosition
        {
            get
            {
                return this.m_basePosition;
            }
            set
            {
                this.m_basePosition = value;
            }
        } 

        public int ComparePosition
        {
            get
            {
                return this.m_comparePosition;
            }
            set
            {
                this.m_comparePosition = value;
            }
        }

        public object OldData
        {
            get
            {
                return this.m_oldData;
            }
            set
            {
                this.m_oldData = value;
            }
        }

        public object NewData
        {
            get
            {
                return this.m_newData;
            }
            set
            {
                this.m_newData = value;
            }
        }

        public DifferenceType DiffType
        {
            get
            {
                return this.m_diffType;
            }
            set
            {
                this.m_diffType = value;
            }
        }

        /// <summary>
        /// No constructor sets this, so it stays null until assigned.
        /// </summary>
        public DiffCollection DifferencesInsideDiff
        {
            get
            {
                return mDifferencesInsideDiff;
            }
            set
            {
                mDifferencesInsideDiff = value;
            }
        }


        /// <summary>
        /// Removed: there is no position in the compare sequence and no new data.
        /// </summary>
        public ItemDiff(int basePosition, object oldData)
        {
            this.m_basePosition = basePosition;
            this.m_comparePosition = -1;
            this.m_newData = null;
            this.m_oldData = oldData;
            this.m_diffType = DifferenceType.Removed;
        }

        /// <summary>
        /// Added: old data is null.
        /// </summary>
        public ItemDiff(int basePosition, int comparePosition, object newData)
        {
            this.m_basePosition = basePosition;
            this.m_comparePosition = comparePosition;
            this.m_newData = newData;
            this.m_oldData = null;
            this.m_diffType = DifferenceType.Added;
        }

        /// <summary>
        /// Replaced: newData comes before oldData here, the reverse of the five-argument
        /// constructor.
        /// </summary>
        public ItemDiff(int basePosition, int comparePosition, object newData, object oldData)
        {
            this.m_basePosition = basePosition;
            this.m_comparePosition = comparePosition;
            this.m_newData = newData;
            this.m_oldData = oldData;
            this.m_diffType = DifferenceType.Replaced;
        }

        /// <summary>
        /// Selects the type explicitly; an integer cast to DifferenceType that the enum does not
        /// define is rejected with a localized message.
        /// </summary>
        public ItemDiff(int basePosition, int comparePosition, DifferenceType type, object oldData, object newData)
        {
            if (Enum.IsDefined(typeof(DifferenceType), type))
            {
                switch (type)
                {
                    case DifferenceType.Added:
                        this.m_basePosition = basePosition;
                        this.m_comparePosition = comparePosition;
                        this.m_newData = newData;
                        // Unlike the typed constructors, this one stores empty strings instead of
                        // null: "" as old data for Added and "" as new data for Removed. Null
                        // checks in ToString, Equals and FileDiffAssert therefore treat these
                        // fields as present.
                        this.m_oldData = "";
                        break;

                    case DifferenceType.Removed:
                        this.m_basePosition = basePosition;
                        this.m_comparePosition = -1;
                        this.m_newData = "";
                        this.m_oldData = oldData;
                        break;

                    case DifferenceType.Replaced:
                        this.m_basePosition = basePosition;
                        this.m_comparePosition = comparePosition;
                        this.m_newData = newData;
                        this.m_oldData = oldData;
                        break;
                }
                this.m_diffType = type;
            }
            else
            {
                throw new Exception(DifferencesLocalization.GetString(DifferencesLocalization.Name.InvalidDifferenceType));
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(DifferencesLocalization.GetString(
                DifferencesLocalization.Name.Diff)).Append("\n");
            stringBuilder.Append(DifferencesLocalization.GetString(
                DifferencesLocalization.Name.BasePosition)).Append(this.BasePosition).Append("\n");
            // Lines are written only for fields that are set: the compare position when it is not
            // -1, and old or new data when they are not null.
            if (this.ComparePosition != -1)
            {
                stringBuilder.Append(
                    DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.CompPosition)).Append(
                    this.ComparePosition).Append("\n");
            }

            if (this.OldData != null)
            {
                stringBuilder.Append(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.OldData)).Append(this.OldData).Append("\n");
            }

            if (this.NewData != null)
            {
                stringBuilder.Append(DifferencesLocalization.GetString(
                    DifferencesLocalization.Name.NewData)).Append(this.NewData).Append("\n");
            }
            stringBuilder.Append(DifferencesLocalization.GetString(
                DifferencesLocalization.Name.Type)).Append(DiffType.ToString()).Append("\n");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Compares type, base position and both data values, but ignores ComparePosition and
        /// DifferencesInsideDiff. This is an overload rather than an override of Object.Equals, and
        /// the class does not implement IEquatable, so collection lookups and Object.Equals calls
        /// do not use it.
        /// </summary>
        public bool Equals(ItemDiff difference)
        {
            if (difference == null)
            {
                return false;
            }

            if (this.DiffType != difference.DiffType)
            {
                return false;
            }

            if (this.BasePosition != difference.BasePosition)
            {
                return false;
            }

            if (this.OldData == null)
            {
                if (difference.OldData != null)
                {
                    return false;
                }
            }
            else
            {
                // Data values use their own Equals: strings compare by value, and other objects
                // compare by whatever their type defines.
                if (!this.OldData.Equals(difference.OldData))
                {
                    return false;
                }
            }

            if (this.NewData == null)
            {
                if (difference.NewData != null)
                {
                    return false;
                }
            }
            else
            {
                if (!this.NewData.Equals(difference.NewData))
                {
                    return false;
                }
            }

            return true;
        }

        private int m_basePosition;
        private int m_comparePosition;
        private object m_oldData;
        private object m_newData;
        private DifferenceType m_diffType;
        private DiffCollection mDifferencesInsideDiff;
    }
}
