/*
 * Declares the telemetry names the GUI reports (events, page views, host platforms), plus two
 * lookups that map a PlasticFlavor to an instrumentation key and a name prefix. Only Plastic and
 * Gluon map to values; any other flavor falls back to an empty string. The Obsolete attribute
 * makes every use of this class raise a compiler warning naming TrackFeatureUseEvent.
 */
using System;

using Codice;
using Codice.LogWrapper;

namespace PlasticGui
{
  /// <summary>
  /// With no error flag set, callers still compile and only get a warning.
  /// </summary>
  [Obsolete("Use TrackFeatureUseEvent instead")]
  public static class PlasticTelemetry
  {
    public enum Event
    {
      TeamEditionConfigurationWindow_OK,
      CloudEditionConfigurationWindow_OK,
      TeamEditionFirstStepsWindow_OK,
      TeamEditionFirstStepsWindow_ValidateKO,
      CloudEditionFirstStepsWindow_OK,
      CloudEditionFirstStepsWindow_ValidateKO,
    }
    public enum PageView
    {
      TeamEditionConfigurationWindow,
      CloudEditionConfigurationWindow,
      TeamEditionFirstStepsWindow,
      CloudEditionFirstStepsWindow,
      TeamEditionStartNewProjectView,
      CreateWorkspaceView,
      CloudEditionDistributedView,
      SwitcherWindow,
      WorkspaceWindow,
      PreferencesWindow,
      AboutWindow,
    }
    /// <summary>
    /// Host platform, passed to Configure together with the application flavor.
    /// </summary>
    public enum Platform
    {
      Windows,
      Mac,
      GTK,
    }

    public static void Configure(
      PlasticFlavor application, Platform platform)
    {
    }

    public static void TrackPageView(PageView name)
    {
    }

    public static void TrackEvent(Event eventName)
    {
    }

    public static void TrackException(Exception exception, string exceptionType)
    {
    }

    public static void Flush()
    {
    }

    private static void TrackUserInfo()
    {
    }

    /// <summary>
    /// Any PlasticFlavor other than Plastic or Gluon yields string.Empty rather than throwing.
    /// </summary>
    static string GetInstrumentationKey(
      PlasticFlavor application)
    {
      switch (application)
      {
        case PlasticFlavor.Plastic:
          return PLASTIC_INSTRUMENTATION_KEY;
        case PlasticFlavor.Gluon:
          return GLUON_INSTRUMENTATION_KEY;
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// For example, PlasticFlavor.Gluon yields "Gluon".
    /// </summary>
    static string GetPrefix(PlasticFlavor application)
    {
      switch (application)
      {
        case PlasticFlavor.Plastic:
          return "PlasticSCM";
        case PlasticFlavor.Gluon:
          return "Gluon";
        default:
          return string.Empty;
      }
    }

    const string PLASTIC_INSTRUMENTATION_KEY = "<PLASTIC_INSTRUMENTATION_KEY>";
    const string GLUON_INSTRUMENTATION_KEY = "<GLUON_INSTRUMENTATION_KEY>";

    /// <summary>
    /// The static readonly initializer creates this logger once per type initialization.
    /// </summary>
    static readonly ILog mLog = LogManager.GetLogger("Telemetry");
  }
}
