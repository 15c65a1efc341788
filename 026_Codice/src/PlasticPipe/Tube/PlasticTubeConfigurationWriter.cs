/*
 * Writes user:password to the path the reader uses, replacing any existing file. It omits the
 * server line when the server equals the reader's default, so reading the file back yields the
 * same server.
 */
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticPipe.Tube
{
    public static class PlasticTubeConfigurationWriter
    {
        public static void WriteConfiguration(PlasticTubeConfiguration conf)
        {
            string tubeConfFilePath = PlasticTubeConfigurationReader.GetTubeConfigurationFilePath();

            List<string> lines = new List<string>(2);
            lines.Add(string.Format("{0}:{1}", conf.UserName, conf.Password));

            if (conf.Server != "tube.example")
                lines.Add(conf.Server);

            File.WriteAllLines(tubeConfFilePath, lines.ToArray());
        }
    }
}
