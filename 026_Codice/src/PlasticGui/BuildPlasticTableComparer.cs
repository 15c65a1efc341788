/*
 * Builds typed comparers for table rows from untyped comparers chosen per column kind. Each result
 * is a nested Comparer that pulls the column value out of both rows with getField and hands the
 * two values to the untyped comparer. So getField must return the type that comparer casts to,
 * such as a long for Number or a DateTime for Date. The string variant adds an ordinal shortcut
 * that rows can opt into one by one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common;

namespace PlasticGui
{
    public static class BuildPlasticTableComparer<T>
    {
        public static IComparer<T> Build(
            PlasticTableColumn.Type type,
            Func<T, object> getField)
        {
            IComparer comparer = null;

            // String columns use the path sorter rather than plain string order. Each other listed
            // column kind maps to its own comparer.
            switch (type)
            {
                case PlasticTableColumn.Type.String:
                    comparer = PathHelper.GetPathSorter();
                    break;

                case PlasticTableColumn.Type.Date:
                    comparer = new DateTimeComparer();
                    break;

                case PlasticTableColumn.Type.Number:
                    comparer = new PositiveLongComparer();
                    break;

                case PlasticTableColumn.Type.RepositoryName:
                    comparer = new RepositoryNameComparer();
                    break;

                case PlasticTableColumn.Type.SecurityMember:
                    comparer = new SecurityMemberComparer();
                    break;

                case PlasticTableColumn.Type.ConfigurationItem:
                    comparer = new ConfigurationTreeNodeItemComparer();
                    break;

                case PlasticTableColumn.Type.ConfigurationStatus:
                    comparer = new ConfigurationTreeNodeStatusComparer();
                    break;
            }

            return new Comparer<T>(comparer, getField);
        }

        public static IComparer<T> BuildSeidComparer(
            string server, Func<T, object> getField)
        {
            return new Comparer<T>(new SeidComparer(server), getField);
        }

        public static IComparer<T> BuildStringComparer(
            Func<T, object> getField,
            Func<T, bool> isFastComparisonEnabled)
        {
            IComparer comparer = PathHelper.GetPathSorter();
            // Ordinal comparison is the fast path. It is used only for pairs where both rows allow
            // it, as decided in IsFastComparisonEnabled.
            IComparer fastComparer = StringComparer.Ordinal;
            return new Comparer<T>(
                comparer,
                fastComparer,
                getField,
                isFastComparisonEnabled);
        }

        /// <summary>
        /// Adapts an untyped comparer to IComparer of a row type. The two-argument constructor
        /// leaves the fast comparer and its predicate null, so those comparers always take the full
        /// path.
        /// </summary>
        internal class Comparer<TC> : IComparer<TC>
        {
            internal Comparer(IComparer comparer, Func<TC, object> getField)
            {
                mComparer = comparer;
                mGetField = getField;
            }

            internal Comparer(
                IComparer comparer,
                IComparer fastComparer,
                Func<TC, object> getField,
                Func<TC, bool> isFastComparisonEnabled)
            {
                mComparer = comparer;
                mFastComparer = fastComparer;
                mGetField = getField;
                mIsFastComparisonEnabled = isFastComparisonEnabled;
            }

            int IComparer<TC>.Compare(TC x, TC y)
            {
                if (IsFastComparisonEnabled(x, y))
                {
                    return mFastComparer.Compare(
                        mGetField(x), mGetField(y));
                }

                return mComparer.Compare(
                    mGetField(x), mGetField(y));
            }

            bool IsFastComparisonEnabled(TC x, TC y)
            {
                if (mIsFastComparisonEnabled == null)
                    return false;

                // Both rows must allow it. If only one does, say a plain row against a flagged
                // row, the pair falls back to the full comparer.
                return mIsFastComparisonEnabled(x) && mIsFastComparisonEnabled(y);
            }

            readonly Func<TC, bool> mIsFastComparisonEnabled;
            readonly Func<TC, object> mGetField;
            readonly IComparer mFastComparer;
            readonly IComparer mComparer;
        }
    }
}
