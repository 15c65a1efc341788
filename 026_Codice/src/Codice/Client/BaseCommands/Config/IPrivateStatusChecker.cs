/*
 * Declares a single check that tells whether the item at a path is private.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Config
{
    public interface IPrivateStatusChecker
    {
        bool IsPrivate(string path);
    }
}
