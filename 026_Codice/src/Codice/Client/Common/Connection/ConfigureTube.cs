/*
 * Sets the tube data connection configuration once, fetching it only when none is set yet.
 */
namespace Codice.Client.Common.Connection
{
    internal static class ConfigureTube
    {
        internal static void Configure()
        {
            if (PlasticPipe.Tube.TubeDataConnection.IsConfigured())
                return;

            Codice.CM.Common.PlasticTubeConfiguration tubeConfiguration =
                TubeConfiguration.GetTubeConfiguration();

            // Throwing here keeps SetPlasticTubeConfiguration from ever receiving null.
            if (tubeConfiguration == null)
                throw new Codice.CM.Common.CmException("TUBE_CONF_UNAVAILABLE");

            PlasticPipe.Tube.TubeDataConnection.SetPlasticTubeConfiguration(
                tubeConfiguration);
        }
    }
}
