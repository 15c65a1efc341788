/*
 * Looks up localized strings in per-assembly resource files under one process-wide culture held by
 * a lazily created singleton. GetString and TryGetString find the calling assembly, derive its
 * resource name, register a ResourceManager for it on first use and query it with the application
 * culture; GetString falls back to an "[[UNLOCALIZED: ...]]" tag. Init and
 * ChangeLocalizationLanguage replace the singleton, dropping its registered managers and cached
 * language list, and set the current thread's UI culture when a language is given.
 * GetCorrectExceptionMessage rewrites client-version mismatch texts and the runtime's resource
 * infinite-recursion message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;

using Codice.Utils;

namespace Codice.CM.Common
{
    public class Localization
    {
        public static bool IsInitialized
        {
            get
            {
                return singleton != null;
            }
        }

        /// <summary>
        /// Null before any initialization.
        /// </summary>
        public static CultureInfo AplicationCulture
        {
            get
            {
                if (singleton != null)
                {
                    return singleton.m_AplicationCulture;
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a new singleton even for the current language; any failure, such as an unknown
        /// culture name, becomes CmException("INVALID_CULTURE").
        /// </summary>
        public static void ChangeLocalizationLanguage(string newLanguage)
        {
            try
            {
                singleton = new Localization(newLanguage);
            }
            catch
            {
                /* exception launcher on reload messages */
                throw new CmException("INVALID_CULTURE");
            }
        }

        /// <summary>
        /// Rebuilds only when no singleton exists or the language differs from the one
        /// GetLanguage.FromCultureInfo gives for the current culture.
        /// </summary>
        public static void Init(string language)
        {
            if (singleton == null ||
                GetLanguage.FromCultureInfo(singleton.m_AplicationCulture) != language)
                singleton = new Localization(language);
        }

        /// <summary>
        /// Lazily creates the singleton with no language, which adopts the thread's current UI
        /// culture.
        /// </summary>
        static Localization Get()
        {
            if (singleton == null)
                Init(null);

            return singleton;
        }

        static void AddResource(
            string resourcename,
            Assembly asm)
        {
            bool lockTaken = false;
            object lockObj = null;
            try
            {
                System.Threading.Monitor.Enter(lockObj = Get().mSyncLock, ref lockTaken);

                // At most one manager per resource name; later calls with the same name keep the
                // first assembly's manager.
                if (!Get().m_resourceManagers.ContainsKey(resourcename))
                    Get().m_resourceManagers.Add(
                        resourcename,
                        new ResourceManager(resourcename, asm));
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(lockObj);
            }
        }

        /// <summary>
        /// A null or empty language keeps the thread's UI culture; otherwise it becomes the
        /// specific culture, "es" giving es-ES.
        /// </summary>
        Localization(string language)
        {
            m_resourceManagers = new Dictionary<string, ResourceManager>();

            if (!string.IsNullOrEmpty(language))
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture =
                    CultureInfo.CreateSpecificCulture(language);
            }

            m_AplicationCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// Copies the application culture onto another thread, since the constructor only changes
        /// the thread that built the singleton; does nothing before initialization.
        /// </summary>
        public static void SetThreadCulture(System.Threading.Thread th)
        {
            if (singleton == null)
                return;

            th.CurrentUICulture = singleton.m_AplicationCulture;
        }


        /// <summary>
        /// Works with Get() and ChangeLocalizationLanguage (no Init)
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String GetString(String name)
        {
            // NoInlining keeps GetCallingAssembly pointing at the real caller, which inlining into
            // that caller could change.
            Assembly assembly = Assembly.GetCallingAssembly();

            string result = GetString(name, assembly);
            if (result != null)
                return result;

            // Name "Foo" asked from assembly "Bar" gives "[[UNLOCALIZED: Foo, BarTranslations]]".
            return GetUnlocalizedString(name, assembly);
        }

        /// <summary>
        /// Works with Init
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryGetString(String name, out string result)
        {
            Assembly assembly = Assembly.GetCallingAssembly();

            // Null when no manager or no value exists for the name.
            result = GetString(name, assembly);
            return result != null;
        }

        public static string GetStringFromResxFile(
            String name,
            string resxName,
            Assembly asm)
        {
            // Registers the manager on first use, then fetches it under the same lock; the lookup
            // itself runs outside the lock.
            AddResource(resxName, asm);

            ResourceManager rm;
            Localization loc = Get();
            bool found;
            lock (loc.mSyncLock)
                found = loc.m_resourceManagers.TryGetValue(resxName, out rm);
            if (found)
                return rm.GetString(name, loc.m_AplicationCulture);

            return null;
        }

        public static string GetCorrectExceptionMessage(string exMessage)
        {
            string clientVersionMsg = GetClientVersionMessage(exMessage);

            if (clientVersionMsg != null)

                // If the client and the server have different versions
                // This method will always return the localized client version message
                return clientVersionMsg;

            // On Mono the message is returned unchanged; elsewhere the recursion-message rewrite
            // is tried.
            if (PlatformIdentifier.IsRunningUnderMono())
                return clientVersionMsg ?? exMessage;

            return FixInfiniteLoopMessage(exMessage);
        }

        static string GetClientVersionMessage(string exMessage)
        {
            try
            {
                // Expects "CLIENT_VERSION_DOESNT_MATCH@x@y" with exactly three '@'-separated
                // parts, x and y becoming the format arguments; any other shape, or any exception
                // such as a null message, gives null.
                if (!exMessage.StartsWith(CLIENT_VERSION_DOESNT_MATCH))
                    return null;

                string[] messageData = exMessage.Split(new char[] { THIRD_EXCEPTION_SEPARATOR });

                if (messageData.Length != 3 ||
                    messageData[0] != CLIENT_VERSION_DOESNT_MATCH)
                    return null;

                return CommonTypesLocalization.GetString(CommonTypesLocalization.Name.ClientVersionDoesntMatch,
                    messageData[1],
                    messageData[2]);

            }
            catch
            {
                return null;
            }
        }

        static string FixInfiniteLoopMessage(string exMessage)
        {
            // Matches the runtime's "Resource lookup failed - infinite recursion detected" text
            // and captures the resource name after "Resource name: ".
            Match result = mInfiniteLoopErrorExp.Match(exMessage);
            if (!result.Success)
                return exMessage;

            string key = result.Groups[KEY_GROUP].ToString();
            // The captured name is looked up in mscorlib's own resources with the application
            // culture.
            string localizedString = GetSystemKeyValue(key);
            if (localizedString == null) // key not found
                return string.Empty;

            try
            {
                // Fills placeholders {0} to {9} with empty strings; a format error, such as a
                // higher index, returns the raw template.
                return string.Format(
                    localizedString,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty);
            }
            catch
            {
                return localizedString;
            }
        }

        static string GetString(String name, Assembly assembly)
        {
            String assemblyName = assembly.GetName().Name;

            string resourceName = GetResourceName(assemblyName);

            return GetStringFromResxFile(name, resourceName, assembly);
        }

        //MONODROID - Method only used in the infinite recursion scenario
        static ResourceManager GetSystemResourceManager()
        {
            // Double-checked creation under a lock on typeof(Environment), so concurrent first
            // calls store one mscorlib manager.
            if (Get().mSystemRM == null)
            {
                bool lockTaken = false;
                Type lockObj = null;
                try
                {
                    System.Threading.Monitor.Enter(lockObj = typeof(System.Environment), ref lockTaken);

                    if (Get().mSystemRM == null)
                    {
                        Get().mSystemRM = new ResourceManager(mscorlibAssemblyName, typeof(String).Assembly);
                    }
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(lockObj);
                }
            }

            return Get().mSystemRM;
        }

        static string GetSystemKeyValue(string key)
        {
            ResourceManager rm = GetSystemResourceManager();
            CultureInfo culture = Get().m_AplicationCulture;

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                // Lookups in the mscorlib manager take their own lock.
                System.Threading.Monitor.Enter(lockObj = Get().mSystemRMLock, ref lockTaken);
                return rm.GetString(key, culture);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(lockObj);
            }
        }

        /// <summary>
        /// this function returns the sorted list of the names of the available languages
        /// </summary>
        public static List<string> GetAvailableCultures()
        {
            // Keys of the language table, sorted.
            List<string> cultures = new List<string>(Get().GetLongAvailableLanguages().Keys);
            cultures.Sort();
            return cultures;
        }

        /// <summary>
        /// the language is one of the names returned by GetAvailableCultures
        /// </summary>
        public static string GetCultureId(string language)
        {
            string cultureId;
            // An unknown name gives an empty string.
            if (Get().GetLongAvailableLanguages().TryGetValue(language, out cultureId))
                return cultureId;

            return string.Empty;
        }

        Dictionary<string, string> GetLongAvailableLanguages()
        {
            // Built once per singleton, so a language change rebuilds the names in the new
            // culture.
            if (mLongAvailableLanguages != null)
                return mLongAvailableLanguages;

            Dictionary<string, string> result = new Dictionary<string, string>();
            result.Add(
                CommonTypesLocalization.GetString(CommonTypesLocalization.Name.English),
                ENGLISH_CULTURE);
            result.Add(
                CommonTypesLocalization.GetString(CommonTypesLocalization.Name.Spanish),
                SPANISH_CULTURE);
            mLongAvailableLanguages = result;
            return result;
        }

        static string GetResourceName(string assemblyName)
        {
            // Assembly "Foo" gives "Foo.FooTranslations".
            return assemblyName + "." + assemblyName + "Translations";
        }

        static string GetUnlocalizedString(String name, Assembly assembly)
        {
            return TAG_LEFT + name + ", " + assembly.GetName().Name + "Translations" + TAG_RIGHT;
        }

        /// <summary>
        /// Read and published without a lock; two threads may each build the table, and either
        /// result serves.
        /// </summary>
        volatile Dictionary<string, string> mLongAvailableLanguages;

        Dictionary<string, ResourceManager> m_resourceManagers;
        CultureInfo m_AplicationCulture;

        /// <summary>
        /// Guards m_resourceManagers.
        /// </summary>
        object mSyncLock = new object();
        System.Resources.ResourceManager mSystemRM = null;
        object mSystemRMLock = new object();

        const string TAG_LEFT = "[[UNLOCALIZED: ";
        const string TAG_RIGHT = "]]";

        const char THIRD_EXCEPTION_SEPARATOR = '@';
        const string CLIENT_VERSION_DOESNT_MATCH = "CLIENT_VERSION_DOESNT_MATCH";

        static Localization singleton = null;
        /// <summary>
        /// The double space before "Resource name" is part of the text matched.
        /// </summary>
        static readonly Regex mInfiniteLoopErrorExp = new Regex(
            "\\[Resource lookup failed - infinite recursion detected.  Resource name: (?<key>.+)\\]",
            RegexOptions.Compiled);

        const string KEY_GROUP = "key";
        const string mscorlibAssemblyName = "mscorlib";

        const string ENGLISH_CULTURE = "en";
        const string SPANISH_CULTURE = "es";
    }
}
