/*
 * Reads and writes a plain-text file that maps servers to key file names, one "server keyfile"
 * pair per line split at the first space. Each lookup parses the whole file and returns the first
 * entry whose server matches, either as a case-insensitive string or as an equal parsed
 * PlasticServer. Adding appends a line. Removing rewrites the file from the remaining entries and
 * reports whether another server still uses the removed key file, so the caller can decide whether
 * to delete it. A missing file reads as empty.
 */
using System.IO;
using System.Collections.Generic;

using PlasticPipe;

namespace Codice.CM.Common.Encryption
{
    static class CryptedServersFile
    {
        internal static string FindKeyFileForServer(
            string server,
            string crypterServersFile,
            BuildPlasticServer buildPlasticServer)
        {
            List<ServerConfiguration> serverConfigurations =
                GetServerConfigurations(crypterServersFile);

            // An empty or missing file means no server has a key file.
            if (serverConfigurations.Count == 0)
                return null;

            ServerConfiguration serverConfiguration = FindServerConfiguration(
                serverConfigurations, server, buildPlasticServer);

            return serverConfiguration == null ? null : serverConfiguration.KeyFile;
        }

        internal static void AddEntryForServer(
            string server,
            string keyFile,
            string crypterServersFile)
        {
            StreamWriter writer = new StreamWriter(
                GetAppendStream(crypterServersFile));

            using(writer)
            {
                WriteServerEncryption(writer, server, keyFile);
            }
        }

        internal static void RemoveEntryForServer(
            string server,
            string crypterServersFile,
            BuildPlasticServer buildPlasticServer,
            out string keyFile,
            out bool isKeyInUse)
        {
            keyFile = null;
            isKeyInUse = false;

            List<ServerConfiguration> serverConfigurations =
                GetServerConfigurations(crypterServersFile);

            if (serverConfigurations.Count == 0)
                return;

            ServerConfiguration serverConfiguration =
                FindServerConfiguration(
                    serverConfigurations, server, buildPlasticServer);

            if (serverConfiguration == null)
                return;

            // The file is rewritten before keyFile and isKeyInUse are set, so if the write fails
            // both out values stay at their defaults.
            serverConfigurations.Remove(serverConfiguration);

            SaveServerConfigurations(serverConfigurations, crypterServersFile);

            keyFile = serverConfiguration.KeyFile;
            // Checked only against the remaining entries. If two servers share one key file,
            // removing one of them reports the file as still in use.
            isKeyInUse = ContainsKeyFile(serverConfigurations, keyFile);
        }

        static List<ServerConfiguration> GetServerConfigurations(string configurationFile)
        {
            List<ServerConfiguration> result = new List<ServerConfiguration>();

            if (!File.Exists(configurationFile))
                return result;

            // FileShare.ReadWrite lets the file be read while another writer has it open.
            StreamReader reader = new StreamReader(
                new FileStream(
                    configurationFile,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite));

            using (reader)
            {
                string line;
                while((line = reader.ReadLine()) != null)
                {
                    // Blank lines are skipped. Because the line is trimmed, the separator can't
                    // sit at index 0, so the check below drops only lines with no space at all.
                    // Everything after the first space is the key file, so key file names may
                    // contain spaces but server names can't.
                    line = line.Trim();
                    if (line == string.Empty)
                        continue;

                    int posSeparator = line.IndexOf(CRIPTO_FILE_SEPARATOR);
                    if (posSeparator <= 0)
                        continue;

                    ServerConfiguration serverConfiguration = new ServerConfiguration();
                    serverConfiguration.Server = line.Substring(0, posSeparator);
                    serverConfiguration.KeyFile = line.Substring(posSeparator + 1);

                    result.Add(serverConfiguration);
                }
            }

            return result;
        }

        static ServerConfiguration FindServerConfiguration(
            List<ServerConfiguration> serverConfigurations,
            string server,
            BuildPlasticServer buildPlasticServer)
        {
            // The requested server is parsed once; each entry is parsed only when the plain string
            // comparison fails.
            PlasticServer plasticServer = buildPlasticServer.FromString(server);

            foreach (ServerConfiguration serverConfiguration in serverConfigurations)
            {
                if (server.Equals(serverConfiguration.Server,
                    System.StringComparison.OrdinalIgnoreCase))
                    return serverConfiguration;

                PlasticServer serverToCompare =
                    buildPlasticServer.FromString(serverConfiguration.Server);

                if (plasticServer.EqualsTo(serverToCompare))
                    return serverConfiguration;
            }

            return null;
        }

        static void WriteServerEncryption(
            StreamWriter writer,
            string server,
            string keyFile)
        {
            // Writes the same format that GetServerConfigurations parses.
            writer.WriteLine(server + CRIPTO_FILE_SEPARATOR + keyFile);
        }

        static void SaveServerConfigurations(
            List<ServerConfiguration> serverConfigurations,
            string configurationFile)
        {
            // FileMode.Create truncates the file, so any entry left out of the list is gone.
            StreamWriter writer = new StreamWriter(
                GetCreateStream(configurationFile));

            using (writer)
            {
                foreach (ServerConfiguration serverConfiguration in serverConfigurations)
                    WriteServerEncryption(
                        writer, serverConfiguration.Server, serverConfiguration.KeyFile);
            }
        }

        static bool ContainsKeyFile(
            List<ServerConfiguration> serverConfigurations,
            string keyFile)
        {
            foreach (ServerConfiguration serverConfiguration in serverConfigurations)
            {
                // Key file names are compared ordinally and case-sensitively.
                if (keyFile == serverConfiguration.KeyFile)
                    return true;
            }

            return false;
        }

        static Stream GetAppendStream(string filePath)
        {
            // Append creates the file if it doesn't exist, and FileShare.Read lets readers open it
            // during the write.
            return new FileStream(
                filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
        }

        static Stream GetCreateStream(string filePath)
        {
            return new FileStream(
                filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        const char CRIPTO_FILE_SEPARATOR = ' ';
    }

    class ServerConfiguration
    {
        internal string Server;
        internal string KeyFile;
    }
}
