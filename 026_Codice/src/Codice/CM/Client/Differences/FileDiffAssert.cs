/*
 * Consistency checks on diff results; each throws a plain Exception describing the first violation
 * and returns silently otherwise. CheckDifferences checks that a DiffCollection is ordered by base
 * position, and CheckDifference checks which fields an item must or must not carry for its
 * DiffType. CheckRemainAllDifferences checks that a count survived the merging of differences into
 * replacements. CheckBlocks and CheckBlock check that blocks do not overlap and that each block's
 * differences run contiguously through its declared base and compare ranges.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Client.Differences
{
	internal class FileDiffAssert
	{
		private FileDiffAssert() {}

		internal static void CheckDifferences(DiffCollection differences)
		{
			bool bOrderDiffError = false;

			// With no collection, or fewer than two items, nothing is checked at all, not even the
			// single item's fields.
			if(differences==null || differences.Count<2)
				return;

			ItemDiff olderDiff = differences[0];
			ItemDiff diff = null;
			int i;

			for(i=1;i<differences.Count;i++)
			{
				diff = differences[i];

				if(olderDiff.BasePosition>diff.BasePosition)
				{
					bOrderDiffError = true;
					break;
				}

				// Two items may share a base position only if their types differ, or if both are
				// Added with non-decreasing compare positions. Two Removed or two Replaced items
				// at the same base position are an ordering error.
				if(olderDiff.BasePosition==diff.BasePosition)
				{
					if(olderDiff.DiffType.Equals(diff.DiffType))
					{
						if(olderDiff.DiffType.Equals(DifferenceType.Added))
						{
							if(olderDiff.ComparePosition>diff.ComparePosition)
							{
								bOrderDiffError = true;
								break;
							}
						}
						else
						{
							bOrderDiffError = true;
							break;
						}
					}
				}

				olderDiff = diff;
			}

			if(bOrderDiffError)
			{
				// On a break, i is the index of the offending item and diff is that item.
				string sMessage = string.Format(
					"Unordered difference in position {0}. "+
					"The difference is:  {1}",i,diff.ToString());

				throw new Exception(sMessage);
			}

			// When the loop finishes, diff holds the last item of the collection, so the field
			// check below runs on that item.
			CheckDifference(diff);
		}

		internal static void CheckDifference(ItemDiff diff)
		{
			string sMessage;

			// -1 is the value the ItemDiff constructors use for an absent position.
			if(diff.BasePosition == -1)
			{
				sMessage = string.Format(
					"The diff {0} haven't got the base position",diff);

				throw new Exception(sMessage);
			}

			switch(diff.DiffType)
			{
				// Added and Replaced both need a compare position and new data. Replaced must also
				// have old data, while Added must not.
				case DifferenceType.Added:
				case DifferenceType.Replaced:
					if(diff.ComparePosition == -1)
					{
						sMessage = string.Format(
							"The diff {0} haven't got the compare position",diff);

						throw new Exception(sMessage);
					}
					if(diff.NewData == null)
					{
						sMessage = string.Format(
							"The diff {0} haven't got the new data",diff);

						throw new Exception(sMessage);
					}

					if(diff.DiffType.Equals(DifferenceType.Replaced))
					{
						if(diff.OldData == null)
						{
							sMessage = string.Format(
								"The replace diff {0} haven't got the old data",diff);

							throw new Exception(sMessage);
						}
					}
					else
					{
						if(diff.OldData != null)
						{
							sMessage = string.Format(
								"The add diff {0} have got the old data and it "+
								"mustn't be it",diff);

							throw new Exception(sMessage);
						}
					}
					break;
				// A removal has to look exactly like the Removed constructor builds it: no compare
				// position, no new data, and some old data.
				case DifferenceType.Removed:
					if(diff.ComparePosition!=-1)
					{
						sMessage = string.Format(
							"The add diff {0} have got the new compare "+
							"position and it mustn't be it",diff);

						throw new Exception(sMessage);
					}
					if(diff.NewData != null)
					{
						sMessage = string.Format(
							"The add diff {0} have got the new data and it "+
							"mustn't be it",diff);

						throw new Exception(sMessage);
					}
					if(diff.OldData == null)
					{
						sMessage = string.Format(
							"The replace diff {0} haven't got the old data",diff);

						throw new Exception(sMessage);
					}
					break;
			}
		}

		/// <summary>
		/// A Replaced item counts twice because it stands for one removed and one added element.
		/// Example: 3 removals and 2 additions (prevDifferences = 5) merged into 2 replacements
		/// plus 1 removal give 2*2 + 1 = 5, which passes.
		/// </summary>
		internal static void CheckRemainAllDifferences(int prevDifferences,DiffCollection differences)
		{
			int count = 0;

			foreach(ItemDiff difference in differences)
			{
				if(difference.DiffType.Equals(DifferenceType.Replaced))
					count += 2;
				else
					count++;
			}

			if(prevDifferences!=count)
			{
				string sMessage = string.Format(
					"Lost {0} differences when we obtain the replaced differences",
					prevDifferences-count);

				throw new Exception(sMessage);
			}
		}

		internal static void CheckBlocks(List<DifferencesBlock> blocks)
		{
			if(blocks==null)
				return;

			// A single block has no neighbour to compare with, so only its internal layout is
			// checked.
			if(blocks.Count<2)
			{
				if(blocks.Count==1)
				{
					DifferencesBlock block = blocks[0];

					CheckBlock(block);
				}
				return;
			}

			DifferencesBlock olderBlock = blocks[0];

			for(int i=1;i<blocks.Count;i++)
			{
				DifferencesBlock block = blocks[i];

				// Blocks must be strictly increasing and must not touch: [3,5] followed by [5,7]
				// fails, while [3,5] followed by [6,8] passes.
				if(olderBlock.EndBasePosition >= block.InitialBasePosition)
				{
					string sMessage = string.Format(
						"Unordered block in position {0}. The previous block is "+
						"from {1} to {2} and this block is from {3} to {4}",
						i,olderBlock.InitialBasePosition,olderBlock.EndBasePosition,
						block.InitialBasePosition,block.EndBasePosition);

					throw new Exception(sMessage);
				}

				CheckBlock(block);

				olderBlock = block;
			}
		}

		internal static void CheckBlock(DifferencesBlock block)
		{
			CheckBlock(block,false);
		}

		/// <summary>
		/// When InResolvedConflict is true, every check is skipped.
		/// </summary>
		internal static void CheckBlock(DifferencesBlock block,bool InResolvedConflict)
		{
			int previousBasePosition = -1;
			int previousComparePosition = -1;

			if(InResolvedConflict)
				return;

			foreach(ItemDiff difference in block.Differences)
			{
				// Only items that have a compare position take part here. The first must sit at
				// InitialComparePosition, and each later one must be exactly one past the
				// previous.
				if(difference.ComparePosition != -1)
				{
					if(previousComparePosition == -1)
					{
						if(difference.ComparePosition!=block.InitialComparePosition)
						{
							string sMessage = string.Format(
								"Initial compare position in block {0} it's not the "+
								"same tha the first compare position {1} in the block "+
								"difference {2}.",
								block.InitialComparePosition,
								difference.ComparePosition,
								difference);
							throw new Exception(sMessage);
						}
					}
					else
					{
						if(difference.ComparePosition != previousComparePosition+1)
						{
							string sMessage = string.Format(
								"The compare position {0} in block compare interval "+
								"[{1},{2}] isn't it. The difference found in the "+
								"expected position was: {3}",
								previousComparePosition + 1,
								block.InitialComparePosition,
								block.EndComparePosition,
								difference);

							throw new Exception(sMessage);
						}
					}

					previousComparePosition = difference.ComparePosition;
				}

				// Base positions start at InitialBasePosition and then either repeat or step by
				// one. A repeat is allowed because several items can share one base position, as
				// CheckDifferences permits for additions.
				if(previousBasePosition == -1)
				{
					if(difference.BasePosition != block.InitialBasePosition)
					{
						string sMessage = string.Format(
							"Initial base position in block {0} it's not the same tha "+
							"the first base position {1} in the block "+
							"difference {2}.",
							block.InitialBasePosition,
							difference.BasePosition,
							difference);

						throw new Exception(sMessage);
					}
				}
				else
				{
					if(difference.BasePosition != previousBasePosition &&
						difference.BasePosition != previousBasePosition + 1)
					{
						string sMessage = string.Format(
							"Unexpected base position for difference {3}. "+
							"It was expected {0} or {1} and was {2}",
							previousBasePosition,
							previousBasePosition+1,
							difference.BasePosition,
							difference);

						throw new Exception(sMessage);
					}
				}

				previousBasePosition = difference.BasePosition;
			}

			// A positive range means the block claims compare positions; the last one seen must
			// then equal the end. Example: Initial 4 and End 6 give a range of 3, so the compare
			// positions must read 4, 5, 6.
			int difCompareRange = (block.EndComparePosition-block.InitialComparePosition)+1;

			if( difCompareRange>0 &&
				previousComparePosition != block.EndComparePosition)
			{
				string sMessage = string.Format(
					"The compare position {0} in block compare interval [{1},{2}] "+
					"isn't it.",
					previousComparePosition + 1,
					block.InitialComparePosition,
					block.EndComparePosition);
				throw new Exception(sMessage);
			}

			// The same closing rule applies to the base side: with a non-empty base range, the
			// last base position seen must equal EndBasePosition.
			int difBaseRange = (block.EndBasePosition-block.InitialBasePosition)+1;

			if( difBaseRange>0 &&
				previousBasePosition != block.EndBasePosition)
			{
				string sMessage = string.Format(
					"Unexpected base position. "+
					"It was expected {0} or {1} and was {2}",
					previousBasePosition,
					previousBasePosition+1,
					previousBasePosition);

				throw new Exception(sMessage);
			}
		}
	}
}
