/*
 * Carries an attribute name parsed from an "att:" spec.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class AttributeSpec : RepObjectSpec
    {
        public string Name;
    }
}
