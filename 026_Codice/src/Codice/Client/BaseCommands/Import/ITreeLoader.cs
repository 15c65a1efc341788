/*
 * Declares one operation, LoadTree, that returns the TreeNode for a changeset given by its numeric
 * id.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Import
{
    public interface ITreeLoader
    {
        TreeNode LoadTree(long csId);
    }
}
