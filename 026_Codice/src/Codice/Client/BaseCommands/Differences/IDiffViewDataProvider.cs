/*
 * Declares what a diff view needs from a revision data source: download requests per revision with
 * a preview factory, data type and extension, a bulk download, lookup of a downloaded file by
 * repository spec and revision, and clearing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Common;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Differences
{
    public interface IDiffViewDataProvider
    {
        void DownloadFile(IPreviewGeneratorFactory previewGeneratorFactory, RepositorySpec repSpec, RevisionInfo rev, EnumRevisionType dataType, string ext);
        void DownloadAll();
        void Clear();
        string GetDownloadedFile(RepositorySpec repSpec, RevisionInfo rev);
    }
}
