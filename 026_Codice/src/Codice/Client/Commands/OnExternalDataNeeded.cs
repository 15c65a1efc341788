/*
 * Callback that receives external data info, a file name and a segment number, and returns an
 * OnExternalDataNeededResult.
 */
using System;

using Codice.CM.Common.Serialization;

namespace Codice.Client.Commands
{
    public delegate OnExternalDataNeededResult OnExternalDataNeeded(
        ExternalDataInfo externalData,
        String file,
        ulong segment);
}
