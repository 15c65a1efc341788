/*
 * Maps the running platform to the process name or executable path of each desktop client, for
 * both the legacy and the new interfaces. Nested classes hold the constants, and the For* methods
 * query PlatformIdentifier to pick one. Mac values are full executable paths inside the
 * application bundle; the other platforms get bare process names.
 */
using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticGui
{
    public static class GetProcessName
    {
        public static class LegacyGui
        {
            public static class Gluon
            {
                public const string Windows = "legacygluon";
                public const string Mac = "/Applications/PlasticSCM.app/Contents/Applications/LegacyGluon.app/Contents/MacOS/LegacyGluon";
            }

            public static class Plastic
            {
                public const string Windows = "legacyplastic";
                public const string Linux = "legacyplasticgui";
                public const string Mac = "/Applications/PlasticSCM.app/Contents/Applications/LegacyPlasticSCM.app/Contents/MacOS/PlasticSCM";
            }
        }

        public static class NewGui
        {
            public static class Gluon
            {
                public const string Windows = "gluon";
                public const string Linux = "gluon";
                public const string Mac = "/Applications/PlasticSCM.app/Contents/Applications/Gluon.app/Contents/MacOS/macgluonx";
            }

            public static class Plastic
            {
                public const string Windows = "plastic";
                public const string Linux = "plasticgui";
                public const string MacAlias = "plasticgui";
                public const string Mac = "/Applications/PlasticSCM.app/Contents/MacOS/macplasticx";
            }
        }

        public static string ForLegacyGui(PlasticFlavor flavor)
        {
            // Any flavor that is not Plastic is treated as Gluon.
            if (flavor.IsPlastic())
                return ForPlastic();

            return ForGluon();
        }

        public static string ForPlastic()
        {
            // Mac is tested before Windows, and any platform that is neither falls through to the
            // Linux name.
            if (PlatformIdentifier.IsMac())
                return LegacyGui.Plastic.Mac;

            if (PlatformIdentifier.IsWindows())
                return LegacyGui.Plastic.Windows;

            return LegacyGui.Plastic.Linux;
        }

        public static string ForGluon()
        {
            // There is no separate Linux case here: every non-Mac platform gets the same name.
            if (PlatformIdentifier.IsMac())
                return LegacyGui.Gluon.Mac;

            return LegacyGui.Gluon.Windows;
        }

        public static string ForPlasticX()
        {
            // Shorthand that asks for the full Mac bundle path rather than the alias.
            return ForPlasticX(false);
        }

        /// <summary>
        /// Windows is checked first, so useAlias only changes the answer on Mac, where true yields
        /// the short alias instead of the bundle path. Linux ignores it.
        /// </summary>
        public static string ForPlasticX(bool useAlias)
        {
            if (PlatformIdentifier.IsWindows())
                return NewGui.Plastic.Windows;

            if (PlatformIdentifier.IsMac() && !useAlias)
                return NewGui.Plastic.Mac;

            if (PlatformIdentifier.IsMac())
                return NewGui.Plastic.MacAlias;

            return NewGui.Plastic.Linux;
        }

        public static string ForGluonX()
        {
            // The order is Windows, then Mac, and everything else gets the Linux name.
            if (PlatformIdentifier.IsWindows())
                return NewGui.Gluon.Windows;

            if (PlatformIdentifier.IsMac())
                return NewGui.Gluon.Mac;

            return NewGui.Gluon.Linux;
        }
        
        static readonly ILog mLog = LogManager.GetLogger("GetProcessName");
    }
}
