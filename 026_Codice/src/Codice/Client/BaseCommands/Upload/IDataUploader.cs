/*
 * An upload whose bytes sent so far and current block can be polled; WaitForFinish blocks until it
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.LogWrapper;
using Codice.Utils.Buffers;

namespace Codice.Client.BaseCommands.Upload
{
    public interface IDataUploader
    {
        long GetUploadedSize();
        CurrentUploadBlock GetCurrentUploadBlock();
        void WaitForFinish();
    }
}
