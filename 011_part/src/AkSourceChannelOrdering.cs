/*
 * Names three source channel orderings, which take the implicit values 0, 1 and 2.
 */
#pragma warning disable 1591

public enum AkSourceChannelOrdering
{
	SourceChannelOrdering_Standard,
	SourceChannelOrdering_Film,
	SourceChannelOrdering_FuMa
};
