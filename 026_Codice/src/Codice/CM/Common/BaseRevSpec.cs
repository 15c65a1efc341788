/*
 * Empty serializable base for revision specs, adding nothing to RepObjectSpec.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class BaseRevSpec : RepObjectSpec
    {
        public BaseRevSpec() { }
    }
}
