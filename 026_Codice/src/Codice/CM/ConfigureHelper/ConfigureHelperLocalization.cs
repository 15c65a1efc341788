/*
 * Supplies the prompts and error texts of a configuration helper, keyed by the Name enum, from one
 * of two sources. After InitForServer the texts come from English or Spanish tables built into
 * TranslatorForServer; otherwise they come from a LocalizationTranslator loaded with the file name
 * "configurehelper" and the chosen culture. Each translator is created on its first lookup and
 * then kept in a static field, and it reads mLanguage only at that moment, so SetLanguage must run
 * before the first GetString call in the chosen mode. GetString falls back to the enum member's
 * name when no text is found, and its params overload fills {0}-style placeholders with
 * string.Format.
 */
namespace Codice.CM.ConfigureHelper
{
    public static class ConfigureHelperLocalization
    {
        /// <summary>
        /// Keys for every text the helper shows. Each value is explicit, so reordering the members
        /// does not renumber them. Any member whose translation comes back null or empty is shown
        /// by GetString as its own name.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum Name
        {
            ConfiguringLanguage = 0,
            ChooseLanguage = 1,
            YesAnswers = 2,
            YesOrNoDefaultYes = 3,
            YesOrNoDefaultNo = 4,
            ConfiguringEdition = 5,
            ChooseEdition = 6,
            ConfiguringWorkingMode = 7,
            ChooseWorkingMode = 8,
            NameWorkingMode = 9,
            NameIdWorkingMode = 10,
            AdWorkingMode = 11,
            LdapWorkingMode = 12,
            UpWorkingMode = 13,
            SSOWorkingMode = 14,
            ConfiguringLdap = 15,
            ConfiguringUp = 16,
            ConfiguringLicenseToken = 17,
            LicenseToken = 18,
            UpUserName = 19,
            UpPassword = 20,
            LdapServer = 21,
            LdapPort = 22,
            LdapDomain = 23,
            LdapUser = 24,
            LdapPassword = 25,
            MsgError = 26,
            AvailableLdapTypes = 27,
            ChooseType = 28,
            InvalidOption = 29,
            InvalidValue = 30,
            InvalidParameter = 31,
            InvalidLanguage = 32,
            InvalidWorkingModeConf = 33,
            InvalidLdapType = 34,
            ParameterNotPresent = 35,
            NoPortInRemotingFile = 36,
            InvalidPortNumber = 37,
            OIDCWorkingMode = 38
        }

        /// <summary>
        /// Server-side source of texts that needs no external file. It picks the English or Spanish
        /// dictionary once, in its constructor, and answers every later lookup from that
        /// dictionary.
        /// </summary>
        private class TranslatorForServer
        {
            /// <summary>
            /// Creates the single instance on the first call and returns the same one afterwards.
            /// The language seen at that first call therefore stays in force from then on.
            /// </summary>
            internal static TranslatorForServer Get()
            {
                if (mTranslator == null)
                    mTranslator = new TranslatorForServer();
                return mTranslator;
            }

            /// <summary>
            /// Returns string.Empty instead of throwing for a key that is not in the dictionary;
            /// GetString then turns that empty result into the enum member's name.
            /// </summary>
            internal string Translate(Name name)
            {
                string translation;
                if (!mTranslations.TryGetValue(name, out translation))
                    return string.Empty;

                return translation;
            }

            TranslatorForServer()
            {
                // Reads the outer class's mLanguage. A null string matches no case label and takes
                // the default branch, so anything other than "es" yields English; for example,
                // "fr" and null both give the English table.
                switch (mLanguage)
                {
                    case "en":
                        mTranslations = GetEnglishTranslations();
                        break;
                    case "es":
                        mTranslations = GetSpanishTranslations();
                        break;
                    default:
                        mTranslations = GetEnglishTranslations();
                        break;
                }
            }

            /// <summary>
            /// Builds a fresh dictionary on each call, but only the constructor calls it, so it
            /// runs once per instance. Entries such as InvalidParameter carry a {0} placeholder and
            /// must be fetched through the params overload of GetString.
            /// </summary>
            static System.Collections.Generic.Dictionary<Name, string> GetEnglishTranslations()
            {
                return new System.Collections.Generic.Dictionary<ConfigureHelperLocalization.Name, string>()
                       {
                           { ConfigureHelperLocalization.Name.ConfiguringLanguage, "Configuring language. These are the available languages" },
                           { ConfigureHelperLocalization.Name.ChooseLanguage, "Choose a language (type a number)" },
                           { ConfigureHelperLocalization.Name.YesAnswers, "yes|y" },
                           { ConfigureHelperLocalization.Name.YesOrNoDefaultYes, "[Y/n]" },
                           { ConfigureHelperLocalization.Name.YesOrNoDefaultNo, "[y/N]" },
                           { ConfigureHelperLocalization.Name.ConfiguringEdition, "Unity VCS comes in two editions: Enterprise for big teams who demand high scalability and Team for groups up to 15 developers. You can learn more about editions in editions.example" },
                           { ConfigureHelperLocalization.Name.ChooseEdition, "Choose the edition you want to install (type a number)" },
                           { ConfigureHelperLocalization.Name.ConfiguringWorkingMode, "Select the users authentication mode. These are the available modes" },
                           { ConfigureHelperLocalization.Name.ChooseWorkingMode, "Choose a mode (type a number)" },
                           { ConfigureHelperLocalization.Name.NameWorkingMode, "Name" },
                           { ConfigureHelperLocalization.Name.NameIdWorkingMode, "Name + ID" },
                           { ConfigureHelperLocalization.Name.AdWorkingMode, "Active Directory" },
                           { ConfigureHelperLocalization.Name.LdapWorkingMode, "LDAP" },
                           { ConfigureHelperLocalization.Name.UpWorkingMode, "User and password" },
                           { ConfigureHelperLocalization.Name.ConfiguringLdap, "Configuring LDAP connection..." },
                           { ConfigureHelperLocalization.Name.ConfiguringUp, "Configure your credentials:" },
                           { ConfigureHelperLocalization.Name.ConfiguringLicenseToken, "Configure autorenewal for subscription licenses:" },
                           { ConfigureHelperLocalization.Name.LicenseToken, "License token [Press ENTER to skip]" },
                           { ConfigureHelperLocalization.Name.UpUserName, "Username" },
                           { ConfigureHelperLocalization.Name.UpPassword, "Password" },
                           { ConfigureHelperLocalization.Name.LdapServer, "LDAP server" },
                           { ConfigureHelperLocalization.Name.LdapPort, "LDAP port [389]" },
                           { ConfigureHelperLocalization.Name.LdapDomain, "LDAP domain" },
                           { ConfigureHelperLocalization.Name.LdapUser, "LDAP user" },
                           { ConfigureHelperLocalization.Name.LdapPassword, "LDAP password" },
                           { ConfigureHelperLocalization.Name.MsgError, "Error: " },
                           { ConfigureHelperLocalization.Name.AvailableLdapTypes, "Available type of LDAP servers" },
                           { ConfigureHelperLocalization.Name.ChooseType, "Type of server (type a number)" },
                           { ConfigureHelperLocalization.Name.InvalidOption, "Invalid option. " },
                           { ConfigureHelperLocalization.Name.InvalidValue, "Invalid value. " },
                           { ConfigureHelperLocalization.Name.InvalidParameter, "Invalid parameter: {0}" },
                           { ConfigureHelperLocalization.Name.InvalidLanguage, "Invalid language: {0}" },
                           { ConfigureHelperLocalization.Name.InvalidWorkingModeConf, "Invalid working mode: {0}" },
                           { ConfigureHelperLocalization.Name.InvalidLdapType, "Invalid LDAP server type: {0}" },
                           { ConfigureHelperLocalization.Name.ParameterNotPresent, "Parameter {0} is not present or is not valid" },
                           { ConfigureHelperLocalization.Name.NoPortInRemotingFile, "There is no port specified in the remoting configuration file" },
                           { ConfigureHelperLocalization.Name.InvalidPortNumber, "Invalid port number: {0}" }
                       };
            }

            /// <summary>
            /// Spanish counterpart keyed the same way as the English table. A key added to one
            /// table and not the other shows the enum name in the language that lacks it.
            /// </summary>
            static System.Collections.Generic.Dictionary<Name, string> GetSpanishTranslations()
            {
                return new System.Collections.Generic.Dictionary<ConfigureHelperLocalization.Name, string>()
                       {
                           {ConfigureHelperLocalization.Name.ConfiguringLanguage, "Configurando el idioma. Éstos son los idiomas disponibles"},
                           { ConfigureHelperLocalization.Name.ChooseLanguage, "Seleccione un idioma (teclee un número)" },
                           { ConfigureHelperLocalization.Name.YesAnswers, "si|s" },
                           { ConfigureHelperLocalization.Name.YesOrNoDefaultYes, "[S/n]" },
                           { ConfigureHelperLocalization.Name.YesOrNoDefaultNo, "[s/N]" },
                           { ConfigureHelperLocalization.Name.ConfiguringEdition, "Unity VCS tiene dos ediciones: Enterprise para equipos grandes que necesitan escalabilidad, y Team para grupos de hasta 15 desarrolladores. Puede obtener más información acerca de las ediciones en editions.example" },
                           { ConfigureHelperLocalization.Name.ChooseEdition, "Seleccione la edición a instalar (type a number)" },
                           { ConfigureHelperLocalization.Name.ConfiguringWorkingMode, "Configurando el modo de seguridad/usuarios. Éstos son los modos disponibles" },
                           { ConfigureHelperLocalization.Name.ChooseWorkingMode, "Seleccione un modo (teclee un número)" },
                           { ConfigureHelperLocalization.Name.NameWorkingMode, "Nombre" },
                           { ConfigureHelperLocalization.Name.NameIdWorkingMode, "Nombre + ID" },
                           { ConfigureHelperLocalization.Name.AdWorkingMode, "Active Directory" },
                           { ConfigureHelperLocalization.Name.LdapWorkingMode, "LDAP" },
                           { ConfigureHelperLocalization.Name.UpWorkingMode, "Usuario y contraseña" },
                           { ConfigureHelperLocalization.Name.ConfiguringLdap, "Configurando la conexión con LDAP ..." },
                           { ConfigureHelperLocalization.Name.ConfiguringUp, "Configure sus credenciales:" },
                           { ConfigureHelperLocalization.Name.ConfiguringLicenseToken, "Configurando autorenovación para licencias de suscripción"},
                           { ConfigureHelperLocalization.Name.LicenseToken, "Token de licencia [Pulse ENTER para omitir]"},
                           { ConfigureHelperLocalization.Name.UpUserName, "Usuario" },
                           { ConfigureHelperLocalization.Name.UpPassword, "Constraseña" },
                           { ConfigureHelperLocalization.Name.LdapServer, "Servidor LDAP" },
                           { ConfigureHelperLocalization.Name.LdapPort, "Puerto LDAP [389]" },
                           { ConfigureHelperLocalization.Name.LdapDomain, "Dominio LDAP" },
                           { ConfigureHelperLocalization.Name.LdapUser, "Nombre de usuario LDAP" },
                           { ConfigureHelperLocalization.Name.LdapPassword, "Contraseña LDAP" },
                           { ConfigureHelperLocalization.Name.MsgError, "Error: " },
                           { ConfigureHelperLocalization.Name.AvailableLdapTypes, "Tipos de servidor LDAP disponibles" },
                           { ConfigureHelperLocalization.Name.ChooseType, "Seleccione su tipo de servidor (teclee un número)" },
                           { ConfigureHelperLocalization.Name.InvalidOption, "Opción no válida. " },
                           { ConfigureHelperLocalization.Name.InvalidValue, "Valor no válido. " },
                           { ConfigureHelperLocalization.Name.InvalidParameter, "Parámetro no válido: {0}" },
                           { ConfigureHelperLocalization.Name.InvalidLanguage, "Idioma no válido: {0}" },
                           { ConfigureHelperLocalization.Name.InvalidWorkingModeConf, "Modo de seguridad/usuarios no válido: {0}" },
                           { ConfigureHelperLocalization.Name.InvalidLdapType, "Tipo de servidor LDAP no válido: {0}" },
                           { ConfigureHelperLocalization.Name.ParameterNotPresent, "El parámetro {0} no se ha especificado o no es válido" },
                           { ConfigureHelperLocalization.Name.NoPortInRemotingFile, "No hay ningún puerto especificado en el fichero de configuración de remoting" },
                           { ConfigureHelperLocalization.Name.InvalidPortNumber, "Número de puerto no válido: {0}" }
                       };
            }

            /// <summary>
            /// Table chosen by the constructor, never replaced afterwards.
            /// </summary>
            System.Collections.Generic.Dictionary<Name, string> mTranslations;
            /// <summary>
            /// Cached server instance, separate from the outer mTranslator that is used outside
            /// server mode.
            /// </summary>
            static TranslatorForServer mTranslator;
        }

        /// <summary>
        /// Sets a flag that is read on every lookup, so texts switch to the built-in tables from
        /// the next GetString on. Nothing in this class clears the flag again.
        /// </summary>
        public static void InitForServer()
        {
            mIsServer = true;
        }

        /// <summary>
        /// Only stores the code. The code reaches a translator when that translator is first built,
        /// so calling this after the first lookup in the current mode does not change the texts
        /// returned.
        /// </summary>
        public static void SetLanguage(string language)
        {
            mLanguage = language;
        }

        /// <summary>
        /// Formats the translated or fallback text with args. For example, InvalidPortNumber with
        /// 70000 in English server mode gives "Invalid port number: 70000". A text with more
        /// placeholders than args makes string.Format throw FormatException. A call with only a
        /// Name binds to the one-argument overload, which does no formatting.
        /// </summary>
        public static string GetString(Name name, params object[] args)
        {
            return string.Format(GetString(name), args);
        }

        public static string GetString(Name name)
        {
            string translation = GetTranslation(name);
            // Treats null and empty alike so that callers always get visible text. For example,
            // the English table has no SSOWorkingMode entry, so the result in server mode is
            // "SSOWorkingMode"; OIDCWorkingMode behaves the same way.
            return string.IsNullOrEmpty(translation) ? name.ToString() : translation;
        }

        static string GetTranslation(Name name)
        {
            // The flag is checked on each call, so after InitForServer any LocalizationTranslator
            // built earlier is simply no longer consulted.
            if (mIsServer)
                return TranslatorForServer.Get().Translate(name);

            // The file name is fixed here; the culture is mLanguage as it stands at the first
            // lookup in this mode.
            return GetTranslator("configurehelper", mLanguage).Translate(name);
        }

        /// <summary>
        /// Builds the translator on the first call. Later calls ignore both arguments and return
        /// the cached instance, even when a different file name or culture is passed.
        /// </summary>
        static Codice.Utils.LocalizationTranslator<Name> GetTranslator(
            string fileName, string culture)
        {
            if (mTranslator == null)
            {
                mTranslator = new Codice.Utils.LocalizationTranslator<ConfigureHelperLocalization.Name>(fileName, culture);
            }
            return mTranslator;
        }

        /// <summary>
        /// Language code read by both translators; it stays null until SetLanguage is called.
        /// </summary>
        static string mLanguage;

        static bool mIsServer = false;
        static Codice.Utils.LocalizationTranslator<ConfigureHelperLocalization.Name> mTranslator;

    }
}
