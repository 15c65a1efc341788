/*
 * Working folder status values, laid out as distinct bits from 1 to 512, with NotControlled as 0.
 * The enum has no Flags attribute, so an ORed value that matches no member formats as a number.
 */
using System;

namespace Codice.Client.Commands
{
	/// <summary>
	/// Flags for the working folder status
	/// </summary>
    public enum Status
    {
		NotControlled = 0,
		Controlled    = 1<<0,
        CheckOut      = 1<<1,
        NotInWorkspace= 1<<2,
        Added         = 1<<3,
        Changed       = 1<<4,
        Ignored       = 1<<5,
        NotOnDisk     = 1<<6,
        AddedNotOnDisk= 1<<7,
        CheckinNotOnDisk = 1<<8,
        CheckoutNotOnDisk = 1<<9
	}
}
