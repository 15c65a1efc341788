#pragma warning disable 1591

public enum AkSpeakerPanningType
{
	/// <summary>
	/// Values are implicit (0, 1, 2); new members belong at the end so existing ones keep their
	/// numbers.
	/// </summary>
	AK_DirectSpeakerAssignment, ///< GameObject direction defines which speaker(s) the sound should be played from.
	AK_BalanceFadeHeight, 		///< Left-right balancing, front-rear fade, and height fade emulate the pan. Perspective is attenuated depending on further away it gets.
	AK_SteeringPanner           ///< Panning is direct. Perspective is ignored.
};
