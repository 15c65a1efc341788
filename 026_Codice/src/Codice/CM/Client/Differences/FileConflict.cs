/*
 * Stores one conflict between the source and destination difference blocks of a file, covering a
 * position range and tagged with a FileConflictTypes value. Every constructor checks that value
 * against the enum's named members before any field is set. Two constructors wrap single blocks
 * into one-element lists, two keep the caller's lists, and two also take per-line origins. The
 * accessors return the first or last item difference of each side, and GetConflictPreviousPosition
 * uses the first ones to find the position just before the conflict.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences
{
    public class FileConflict
    {
        public List<DifferencesBlock> SrcDifferencesBlocks { get { return m_srcDiffBlocks; } }
        public List<DifferencesBlock> DstDifferencesBlocks { get { return m_dstDiffBlocks; } }
        public int InitialPosition { get { return m_initalPosition; } }
        public int EndPosition { get { return m_endPosition; } }
        public FileConflictTypes Type { get { return m_type; } }

        public FileConflict(
            DifferencesBlock srcDiffBlock,
            DifferencesBlock dstDiffBlock,
            int intialPostion,
            int endPosition,
            FileConflictTypes type)
        {
            // Enum.IsDefined rejects any integer cast to FileConflictTypes that is not a named
            // member. The exception carries a localized message and is thrown before any field is
            // assigned.
            if (!System.Enum.IsDefined(typeof(FileConflictTypes), type))
                throw new System.Exception(DifferencesLocalization.GetString(DifferencesLocalization.Name.NotValidFileConflictType));

            // A null block leaves the list field null rather than empty, so SrcDifferencesBlocks
            // or DstDifferencesBlocks can return null. ObtainFirstDifference and
            // ObtainLastDifference treat a null list and an empty list the same way.
            if (srcDiffBlock != null)
            {
                m_srcDiffBlocks = new List<DifferencesBlock>();
                m_srcDiffBlocks.Add(srcDiffBlock);
            }

            if (dstDiffBlock != null)
            {
                m_dstDiffBlocks = new List<DifferencesBlock>();
                m_dstDiffBlocks.Add(dstDiffBlock);
            }

            m_initalPosition = intialPostion;
            m_endPosition = endPosition;

            m_type = type;
        }

        public FileConflict(
            List<DifferencesBlock> srcDiffBlocks,
            List<DifferencesBlock> dstDiffBlocks,
            int intialPostion,
            int endPosition,
            FileConflictTypes type)
        {
            if (!System.Enum.IsDefined(typeof(FileConflictTypes), type))
                throw new System.Exception(DifferencesLocalization.GetString(DifferencesLocalization.Name.NotValidFileConflictType));

            // The lists are kept by reference, not copied, so later changes the caller makes to
            // them show through the properties. Null lists are accepted here as well.
            m_srcDiffBlocks = srcDiffBlocks;
            m_dstDiffBlocks = dstDiffBlocks;

            m_initalPosition = intialPostion;
            m_endPosition = endPosition;

            m_type = type;
        }

        public FileConflict(
            DifferencesBlock srcDiffBlock,
            DifferencesBlock dstDiffBlock,
            int intialPostion,
            int endPosition,
            List<LineOriginTypes> origins,
            FileConflictTypes type)
        {
            if (!System.Enum.IsDefined(typeof(FileConflictTypes), type))
                throw new System.Exception(DifferencesLocalization.GetString(DifferencesLocalization.Name.NotValidFileConflictType));

            if (srcDiffBlock != null)
            {
                m_srcDiffBlocks = new List<DifferencesBlock>();
                m_srcDiffBlocks.Add(srcDiffBlock);
            }

            if (dstDiffBlock != null)
            {
                m_dstDiffBlocks = new List<DifferencesBlock>();
                m_dstDiffBlocks.Add(dstDiffBlock);
            }

            m_initalPosition = intialPostion;
            m_endPosition = endPosition;
            
            m_type = type;
            // Only the constructors that take origins set LinesOrigins; the other two leave it
            // null. It is a public field, so any caller can replace it.
            LinesOrigins = origins;
        }

        public FileConflict(
            List<DifferencesBlock> srcDiffBlocks,
            List<DifferencesBlock> dstDiffBlocks,
            int intialPostion,
            int endPosition,
            List<LineOriginTypes> origins,
            FileConflictTypes type)
        {
            if (!System.Enum.IsDefined(typeof(FileConflictTypes), type))
                throw new System.Exception(DifferencesLocalization.GetString(DifferencesLocalization.Name.NotValidFileConflictType));

            m_srcDiffBlocks = srcDiffBlocks;
            m_dstDiffBlocks = dstDiffBlocks;

            m_initalPosition = intialPostion;
            m_endPosition = endPosition;

            m_type = type;
            LinesOrigins = origins;
        }

        /// <summary>
        /// Gets the previous line affected by the change.
        /// The value should be -1 if is the first line, since we do not know if
        /// the last change was an add or a delete does not give the correct result in all cases,
        /// for example if the last change was a grouped change it does not apply.
        /// We will consider the position of the first item that is an add or a delete.
        /// </summary>
        public int GetConflictPreviousPosition()
        {
            // The result starts one before InitialPosition and moves forward by one when the
            // deciding first difference is an addition. For example, with InitialPosition 10, a
            // source Added at base 4 and a destination Deleted at base 7, the source is earlier
            // and Added, so the result is 10. If the destination were earlier, the result would
            // stay 9.
            int previousPosition = InitialPosition - 1;

            ItemDiff itemDiffSrc = ObtainFirstDifference(SrcDifferencesBlocks);
            ItemDiff itemDiffDst = ObtainFirstDifference(DstDifferencesBlocks);

            // When both sides have a first difference, the one with the lower BasePosition
            // decides.
            if (itemDiffSrc != null && itemDiffDst != null)
            {
                if (itemDiffSrc.BasePosition < itemDiffDst.BasePosition)
                {
                    if (itemDiffSrc.DiffType.Equals(DifferenceType.Added))
                        previousPosition++;
                }
                else if (itemDiffDst.BasePosition < itemDiffSrc.BasePosition)
                {
                    if (itemDiffDst.DiffType.Equals(DifferenceType.Added))
                        previousPosition++;
                }
                else
                {
                    // When both start at the same base position, the result moves only if both are
                    // additions. An Added paired with any other type keeps InitialPosition - 1.
                    if (itemDiffSrc.DiffType.Equals(itemDiffDst.DiffType) && itemDiffSrc.DiffType.Equals(DifferenceType.Added))
                        previousPosition++;
                }
            }
            else if (itemDiffSrc  != null)
            {
                if (itemDiffSrc.DiffType.Equals(DifferenceType.Added))
                    previousPosition++;
            }
            else if (itemDiffDst != null)
            {
                if (itemDiffDst.DiffType.Equals(DifferenceType.Added))
                    previousPosition++;
            }

            return previousPosition;
        }

        public ItemDiff GetFirstSourceDifference()
        {
            return ObtainFirstDifference(SrcDifferencesBlocks);
        }

        public ItemDiff GetFirstDestinationDifference()
        {
            return ObtainFirstDifference(DstDifferencesBlocks);
        }

        public ItemDiff GetLastSourceDifference()
        {
            return ObtainLastDifference(SrcDifferencesBlocks);
        }

        public ItemDiff GetLastDestinationDifference()
        {
            return ObtainLastDifference(DstDifferencesBlocks);
        }

        public List<LineOriginTypes> LinesOrigins;

        /// <summary>
        /// Only the first block's first item is examined. If that block is null or empty, the
        /// result is null even when later blocks hold differences.
        /// </summary>
        ItemDiff ObtainFirstDifference(List<DifferencesBlock> differencesBlocks)
        {
            if (differencesBlocks == null || differencesBlocks.Count == 0)
                return null;

            DifferencesBlock diffBlock = differencesBlocks[0];
            if (diffBlock == null || diffBlock.Differences == null || diffBlock.Differences.Count == 0)
                return null;

            return diffBlock.Differences[0];
        }

        ItemDiff ObtainLastDifference(List<DifferencesBlock> differencesBlocks)
        {
            if (differencesBlocks == null || differencesBlocks.Count == 0)
                return null;

            // This mirrors ObtainFirstDifference: only the last block's last item is read, and a
            // null or empty last block gives null.
            DifferencesBlock diffBlock = differencesBlocks[differencesBlocks.Count - 1];
            if (diffBlock == null || diffBlock.Differences == null || diffBlock.Differences.Count == 0)
                return null;

            return diffBlock.Differences[diffBlock.Differences.Count - 1];
        }

        List<DifferencesBlock> m_srcDiffBlocks;
        List<DifferencesBlock> m_dstDiffBlocks;

        /// <summary>
        /// Both positions are stored as given, with no check on their order or range.
        /// </summary>
        int m_initalPosition;
        int m_endPosition;

        FileConflictTypes m_type;
    }
}
