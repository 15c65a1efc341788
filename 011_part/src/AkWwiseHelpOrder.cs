/*
 * Holds a single fixed value, 200, named WwiseHelpOrder.
 */
#pragma warning disable 1591

public enum AkWwiseHelpOrder
{
	WwiseHelpOrder = 200,
}
