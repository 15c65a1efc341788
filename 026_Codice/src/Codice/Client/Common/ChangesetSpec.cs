/*
 * Changeset specs: a numeric changeset number, or a GUID in GuidChangesetSpec.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class ChangesetSpec : RepObjectSpec
    {
        public long csNumber;
    }

    public class GuidChangesetSpec : ChangesetSpec
    {
        public Guid csGuid;
    }
}
