/*
 * Finds the hardware address of an IP by scanning the ARP table text line by line. The first line
 * that holds the address as a whole token and a six-group MAC that is not all zeros decides the
 * result. ReadTable reads /proc/net/arp when that file exists and otherwise runs "arp -a" and
 * captures its output. Any failure there gives null, which TryGetPhysicalAddress reports as false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace PlasticPipe.Client
{
    /// <summary>
    /// Looks up the hardware address of a host of the local network in the machine's ARP table:
    /// /proc/net/arp where the system has it, the output of "arp -a" elsewhere.
    /// </summary>
    public static class GetArpTable
    {
        public static bool TryGetPhysicalAddress(IPAddress ip, out PhysicalAddress address)
        {
            address = null;

            if (ip == null)
                return false;

            string table = ReadTable();

            if (table == null)
                return false;

            string ipText = ip.ToString();

            foreach (string line in table.Split('\n'))
            {
                if (!Regex.IsMatch(line, @"(^|[\s(])" + Regex.Escape(ipText) + @"($|[\s)])"))
                    continue;

                // Groups may be separated by ':' or '-' and hold one or two hex digits. For
                // example, "0:1a:2b:3c:4d:5e" gives the bytes 00 1A 2B 3C 4D 5E.
                Match mac = MAC_PATTERN.Match(line);

                if (!mac.Success)
                    continue;

                byte[] bytes = new byte[6];
                // Groups 1 to 6 of the match are the six octets; group 0 is the whole match.
                for (int i = 0; i < 6; i++)
                    bytes[i] = Convert.ToByte(mac.Groups[i + 1].Value, 16);

                // An incomplete entry shows as all zeros.
                if (Array.TrueForAll(bytes, b => b == 0))
                    continue;

                address = new PhysicalAddress(bytes);
                return true;
            }

            return false;
        }

        static string ReadTable()
        {
            try
            {
                if (File.Exists(PROC_ARP))
                    return File.ReadAllText(PROC_ARP);

                ProcessStartInfo info = new ProcessStartInfo("arp", "-a");
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.CreateNoWindow = true;

                using (Process process = Process.Start(info))
                {
                    // The output is read to the end before waiting, so a full output pipe cannot
                    // leave the process stuck while this waits for it to exit.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        const string PROC_ARP = "/proc/net/arp";

        static readonly Regex MAC_PATTERN = new Regex(
            @"([0-9a-fA-F]{1,2})[:-]([0-9a-fA-F]{1,2})[:-]([0-9a-fA-F]{1,2})[:-]" +
            @"([0-9a-fA-F]{1,2})[:-]([0-9a-fA-F]{1,2})[:-]([0-9a-fA-F]{1,2})");
    }
}
