/*
 * Gives three window names fixed integer values.
 */
#pragma warning disable 1591

public enum AkWwiseWindowOrder
{
	WwiseSettings = 305,
	/// <summary>
	/// Implicitly 306, one more than the member before it.
	/// </summary>
	WwiseInitializationSettings,
	WwisePicker = 2300,
}
