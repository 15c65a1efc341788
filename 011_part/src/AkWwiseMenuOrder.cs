/*
 * Holds a single fixed value, 200, the same number as WwiseHelpOrder.
 */
#pragma warning disable 1591

public enum AkWwiseMenuOrder
{
	ConvertIDs = 200
}
