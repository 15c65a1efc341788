/*
 * Serializable checkout result holding revision infos and an after-trigger flag that starts false.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.CM.Interfaces
{
    [System.Serializable]
	public class CheckOutResult
	{
        public Codice.CM.Common.Serialization.RevisionInfoArray RevInfos;

		public bool HasAfterTrigger = false;
    }
}
