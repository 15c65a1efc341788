/*
 * Writes small text files that describe a local binary file, so a diff viewer has text to show for
 * a local binary side. Each file holds four localized lines: a changeset label, the formatted
 * size, the current user name and the last write time. Every file is created as a temp file and
 * tracked in a list until Clear deletes them all. WriteBinaryProperties is static and can be
 * called with any values and target path.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewLocalBinaryMetadataProvider
    {
        internal string Create(string path)
        {
            string metadataTmpFile = BaseServices.GetTmpFilePath();

            // The path is registered before anything is written, so Clear deletes it even if a
            // later step throws.
            mTmpFiles.Add(metadataTmpFile);

            FileInfo fInfo = new FileInfo(path);

            // "CO" is passed as the changeset label for local content. The owner is the current
            // user name, not read from the file.
            WriteBinaryProperties(
                "CO",
                fInfo.Length,
                UserInfo.Get().GetCurrentUserName(),
                fInfo.LastWriteTime,
                metadataTmpFile);

            return metadataTmpFile;
        }

        internal void Clear()
        {
            // Every tracked temp file is deleted and the list is emptied, so a second Clear does
            // nothing.
            foreach (string tmpFile in mTmpFiles)
                BaseServices.DeleteTmpFile(tmpFile);

            mTmpFiles.Clear();
        }

        internal static void WriteBinaryProperties(
           string changeset, long size, string owner, DateTime timeStamp, string path)
        {
            // Passing false overwrites any existing content at path instead of appending.
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                writer.WriteLine(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.BinFileMetadataChangeset), changeset));

                writer.WriteLine(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.BinFileMetadataSize),
                    SizeConverter.ConvertToSizeString(size)));

                writer.WriteLine(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.BinFileMetadataCreated), owner));

                writer.WriteLine(string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.BinFileMetadataModified),
                    timeStamp.ToString()));
            }
        }

        List<string> mTmpFiles = new List<string>();
    }
}
