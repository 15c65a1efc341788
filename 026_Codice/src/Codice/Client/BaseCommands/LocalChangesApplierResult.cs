/*
 * Carries the outcome of applying local changes: skipped locks, errors ignored along the way, and
 * paths holding pending changes.
 */
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class LocalChangesApplierResult
    {
        public readonly List<string> SkippedLocks = new List<string>();
        public readonly List<ItemError> IgnoredErrors = new List<ItemError>();
        public readonly List<string> PendingChangesPaths = new List<string>();
    }
}
