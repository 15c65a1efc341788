/*
 * Classifies a file as text, binary or unknown using two case-insensitive lookup tables, one keyed
 * by whole file names and one keyed by extensions. A file-name match always takes precedence, so a
 * name listed there wins whatever its extension; only when it misses is the extension consulted,
 * and anything in neither table is Unknown. Each table is built on the first lookup that needs it
 * and then kept in a static field for every later call, so the lists themselves are the only thing
 * to edit when a type has to be added or moved between the text and binary groups.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    public static class WellKnownFileTypes
    {
        /// <summary>
        /// Worked cases: ("Makefile", "") returns Text from the name table; ("logo.PNG", ".PNG")
        /// returns Binary from the extension table; ("notes.xyz", ".xyz") returns Unknown. fileName
        /// is compared as one whole string, so a value that still carries a directory, such as
        /// "src/Makefile", misses the name table and falls through to the extension. Extensions
        /// must carry the leading dot, as every key does, so "png" without it finds nothing. When
        /// the name lookup misses, extension must not be null, because Dictionary.ContainsKey
        /// throws ArgumentNullException on a null key.
        /// </summary>
        public static FileType GetFileType(string fileName, string extension)
        {
            // A null or empty name yields Unknown even when the extension would be known, and
            // neither table is built on this path.
            if (string.IsNullOrEmpty(fileName))
                return FileType.Unknown;

            // The name table is created on the first call that gets past the empty-name check and
            // reused afterwards.
            if (mWellKnownFileNames == null)
                mWellKnownFileNames = InitializeWellKnownFileNames();

            // A name hit returns at once, so "Dockerfile" is Text here without the extension being
            // looked at; a name such as "app.dockerfile" is still Text, but through the
            // ".DOCKERFILE" extension key instead.
            if (mWellKnownFileNames.ContainsKey(fileName))
                return mWellKnownFileNames[fileName];

            // The extension table is built only once a name lookup has missed, so calls always
            // answered by name never build it.
            if (mWellKnownExtensions == null)
                mWellKnownExtensions = InitializeWellKnownExtensions();

            // Matching ignores case, so ".cs", ".Cs" and ".CS" all give Text. The compound key
            // ".CSPROJ.USER" matches only when the caller passes that whole suffix; the last
            // segment alone, ".USER", has its own entry with the same result.
            if (mWellKnownExtensions.ContainsKey(extension))
                return mWellKnownExtensions[extension];

            // Files in neither table, including those with an empty extension and an unlisted
            // name, end up here.
            return FileType.Unknown;
        }

        /// <summary>
        /// Builds the extension table: every key starts with a dot and maps to Text or Binary, with
        /// the Unity asset formats in their own group but also treated as Text. The collection
        /// initializer calls Add for each entry, so a key that already exists, in any letter case,
        /// throws ArgumentException when the table is first built, and that exception surfaces from
        /// the GetFileType call that triggered it. Any new entry therefore needs a check against
        /// the whole list ignoring case, not just the group it is added to.
        /// </summary>
        static Dictionary<string, FileType> InitializeWellKnownExtensions()
        {
            // StringComparer.OrdinalIgnoreCase compares characters without culture rules, so the
            // upper-case keys here match lower-case or mixed-case input the same way on every
            // machine, and keys like ".C++" or ".ZSH-THEME" are matched literally.
            return new Dictionary<string, FileType>(StringComparer.OrdinalIgnoreCase)
            {
                // Text

                { ".ADA", FileType.Text},
                { ".AM", FileType.Text},
                { ".APPLESCRIPT", FileType.Text},
                { ".ASA", FileType.Text},
                { ".ASAX", FileType.Text},
                { ".ASCX", FileType.Text},
                { ".ASHX", FileType.Text},
                { ".ASIX", FileType.Text},
                { ".ASMX", FileType.Text},
                { ".ASP", FileType.Text},
                { ".ASPX", FileType.Text},
                { ".ATOM", FileType.Text},
                { ".AXAML", FileType.Text},
                { ".AXML", FileType.Text},
                { ".BAS", FileType.Text},
                { ".BASH", FileType.Text},
                { ".BASHRC", FileType.Text},
                { ".BASH_ALIASES", FileType.Text},
                { ".BASH_LOGIN", FileType.Text},
                { ".BASH_LOGOUT", FileType.Text},
                { ".BASH_PROFILE", FileType.Text},
                { ".BAT", FileType.Text},
                { ".BOWERRC", FileType.Text},
                { ".BPMN", FileType.Text},
                { ".BRS", FileType.Text},
                { ".C", FileType.Text},
                { ".C++", FileType.Text},
                { ".C--", FileType.Text},
                { ".CAKE", FileType.Text},
                { ".CBL", FileType.Text},
                { ".CC", FileType.Text},
                { ".CGINC", FileType.Text},
                { ".CJS", FileType.Text},
                { ".CLJ", FileType.Text},
                { ".CLJC", FileType.Text},
                { ".CLJS", FileType.Text},
                { ".CLJX", FileType.Text},
                { ".CLOJURE", FileType.Text},
                { ".CMD", FileType.Text},
                { ".COFFEE", FileType.Text},
                { ".COMPUTE", FileType.Text},
                { ".CONF", FileType.Text},
                { ".CONFIG", FileType.Text},
                { ".CONTAINERFILE", FileType.Text},
                { ".CPP", FileType.Text},
                { ".CPT", FileType.Text},
                { ".CPY", FileType.Text},
                { ".CS", FileType.Text},
                { ".CSH", FileType.Text},
                { ".CSHRC", FileType.Text},
                { ".CSHTML", FileType.Text},
                { ".CSL", FileType.Text},
                { ".CSON", FileType.Text},
                { ".CSPROJ", FileType.Text},
                { ".CSPROJ.USER", FileType.Text},
                { ".CSS", FileType.Text},
                { ".CSX", FileType.Text},
                { ".CTP", FileType.Text},
                { ".CU", FileType.Text},
                { ".CUH", FileType.Text},
                { ".CXX", FileType.Text},
                { ".DART", FileType.Text},
                { ".DBML", FileType.Text},
                { ".DCD", FileType.Text},
                { ".DFM", FileType.Text},
                { ".DIFF", FileType.Text},
                { ".DITA", FileType.Text},
                { ".DITAMAP", FileType.Text},
                { ".DOCKERFILE", FileType.Text},
                { ".DPR", FileType.Text},
                { ".DSP", FileType.Text},
                { ".DSQL", FileType.Text},
                { ".DTD", FileType.Text},
                { ".DTML", FileType.Text},
                { ".EBUILD", FileType.Text},
                { ".EDN", FileType.Text},
                { ".EJS", FileType.Text},
                { ".ENT", FileType.Text},
                { ".ERB", FileType.Text},
                { ".ES6", FileType.Text},
                { ".EYAML", FileType.Text},
                { ".EYML", FileType.Text},
                { ".FRM", FileType.Text},
                { ".FS", FileType.Text},
                { ".FSI", FileType.Text},
                { ".FSPROJ", FileType.Text},
                { ".FSSCRIPT", FileType.Text},
                { ".FSX", FileType.Text},
                { ".FX", FileType.Text},
                { ".FXH", FileType.Text},
                { ".FXML", FileType.Text},
                { ".GEMSPEC", FileType.Text},
                { ".GITIGNORE", FileType.Text},
                { ".GITIGNORE_GLOBAL", FileType.Text},
                { ".GO", FileType.Text},
                { ".GRADLE", FileType.Text},
                { ".GROOVY", FileType.Text},
                { ".GVY", FileType.Text},
                { ".GYP", FileType.Text},
                { ".GYPI", FileType.Text},
                { ".H", FileType.Text},
                { ".H++", FileType.Text},
                { ".H--", FileType.Text},
                { ".HANDLEBARS", FileType.Text},
                { ".HAR", FileType.Text},
                { ".HBS", FileType.Text},
                { ".HH", FileType.Text},
                { ".HJS", FileType.Text},
                { ".HLSL", FileType.Text},
                { ".HLSLI", FileType.Text},
                { ".HPP", FileType.Text},
                { ".HTM", FileType.Text},
                { ".HTML", FileType.Text},
                { ".HTMLS", FileType.Text},
                { ".HTX", FileType.Text},
                { ".HXX", FileType.Text},
                { ".I", FileType.Text},
                { ".ICED", FileType.Text},
                { ".II", FileType.Text},
                { ".IML", FileType.Text},
                { ".INI", FileType.Text},
                { ".INL", FileType.Text},
                { ".INO", FileType.Text},
                { ".IPP", FileType.Text},
                { ".IPY", FileType.Text},
                { ".IPYNB", FileType.Text},
                { ".ISML", FileType.Text},
                { ".JADE", FileType.Text},
                { ".JAV", FileType.Text},
                { ".JAVA", FileType.Text},
                { ".JENKINKSFILE", FileType.Text},
                { ".JL", FileType.Text},
                { ".JMX", FileType.Text},
                { ".JS", FileType.Text},
                { ".JSCSRC", FileType.Text},
                { ".JSHTM", FileType.Text},
                { ".JSLINTRC", FileType.Text},
                { ".JSON", FileType.Text},
                { ".JSONC", FileType.Text},
                { ".JSONLD", FileType.Text},
                { ".JSP", FileType.Text},
                { ".JSX", FileType.Text},
                { ".KSH", FileType.Text},
                { ".LATEX", FileType.Text},
                { ".LAUNCH", FileType.Text},
                { ".LAYOUT", FileType.Text},
                { ".LESS", FileType.Text},
                { ".LOG", FileType.Text},
                { ".LUA", FileType.Text},
                { ".M", FileType.Text},
                { ".MAK", FileType.Text},
                { ".MAP", FileType.Text},
                { ".MARKDN", FileType.Text},
                { ".MARKDOWN", FileType.Text},
                { ".MD", FileType.Text},
                { ".MDOC", FileType.Text},
                { ".MDOWN", FileType.Text},
                { ".MDS", FileType.Text},
                { ".MDTEXT", FileType.Text},
                { ".MDTXT", FileType.Text},
                { ".MDWN", FileType.Text},
                { ".MENU", FileType.Text},
                { ".MJS", FileType.Text},
                { ".MK", FileType.Text},
                { ".MKD", FileType.Text},
                { ".MM", FileType.Text},
                { ".MOD", FileType.Text},
                { ".MXML", FileType.Text},
                { ".MYAPP", FileType.Text},
                { ".NF", FileType.Text},
                { ".NUSPEC", FileType.Text},
                { ".OPML", FileType.Text},
                { ".ORDEREDTEST", FileType.Text},
                { ".OWL", FileType.Text},
                { ".PAC", FileType.Text},
                { ".PAS", FileType.Text},
                { ".PATCH", FileType.Text},
                { ".PERL", FileType.Text},
                { ".PHP", FileType.Text},
                { ".PHP3", FileType.Text},
                { ".PHP4", FileType.Text},
                { ".PHP5", FileType.Text},
                { ".PHTML", FileType.Text},
                { ".PJS", FileType.Text},
                { ".PKS", FileType.Text},
                { ".PL", FileType.Text},
                { ".PLIST", FileType.Text},
                { ".PM", FileType.Text},
                { ".POD", FileType.Text},
                { ".PODSPEC", FileType.Text},
                { ".PRG", FileType.Text},
                { ".PROFILE", FileType.Text},
                { ".PROJ", FileType.Text},
                { ".PROPS", FileType.Text},
                { ".PS1", FileType.Text},
                { ".PSD1", FileType.Text},
                { ".PSGI", FileType.Text},
                { ".PSH", FileType.Text},
                { ".PSM1", FileType.Text},
                { ".PSRC", FileType.Text},
                { ".PSSC", FileType.Text},
                { ".PT", FileType.Text},
                { ".PUBLISHSETTINGS", FileType.Text},
                { ".PUBXML", FileType.Text},
                { ".PUG", FileType.Text},
                { ".PY", FileType.Text},
                { ".PYI", FileType.Text},
                { ".PYW", FileType.Text},
                { ".R", FileType.Text},
                { ".RAKE", FileType.Text},
                { ".RB", FileType.Text},
                { ".RBI", FileType.Text},
                { ".RBX", FileType.Text},
                { ".RBXLX", FileType.Text},
                { ".RBXMX", FileType.Text},
                { ".RDF", FileType.Text},
                { ".RDLC", FileType.Text},
                { ".REJ", FileType.Text},
                { ".RESX", FileType.Text},
                { ".RHISTORY", FileType.Text},
                { ".RHTML", FileType.Text},
                { ".RJS", FileType.Text},
                { ".RNG", FileType.Text},
                { ".RPROFILE", FileType.Text},
                { ".RPY", FileType.Text},
                { ".RS", FileType.Text},
                { ".RSS", FileType.Text},
                { ".RT", FileType.Text},
                { ".RU", FileType.Text},
                { ".SCS", FileType.Text},
                { ".SCSS", FileType.Text},
                { ".SETTINGS", FileType.Text},
                { ".SH", FileType.Text},
                { ".SHADER", FileType.Text},
                { ".SHAR", FileType.Text},
                { ".SHPROJ", FileType.Text},
                { ".SHR", FileType.Text},
                { ".SHTML", FileType.Text},
                { ".SLN", FileType.Text},
                { ".SQL", FileType.Text},
                { ".SQR", FileType.Text},
                { ".SRA", FileType.Text},
                { ".SRD", FileType.Text},
                { ".SRF", FileType.Text},
                { ".SRJ", FileType.Text},
                { ".SRM", FileType.Text},
                { ".SRP", FileType.Text},
                { ".SRQ", FileType.Text},
                { ".SRS", FileType.Text},
                { ".SRU", FileType.Text},
                { ".SRW", FileType.Text},
                { ".STORYBOARD", FileType.Text},
                { ".SVG", FileType.Text},
                { ".SWIFT", FileType.Text},
                { ".T", FileType.Text},
                { ".TARGETS", FileType.Text},
                { ".TCSHRC", FileType.Text},
                { ".TESTRUNCONFIG", FileType.Text},
                { ".TEXT", FileType.Text},
                { ".TLD", FileType.Text},
                { ".TMX", FileType.Text},
                { ".TOML", FileType.Text},
                { ".TS", FileType.Text},
                { ".TSX", FileType.Text},
                { ".TX8", FileType.Text},
                { ".TXT", FileType.Text},
                { ".UNX", FileType.Text},
                { ".USER", FileType.Text},
                { ".VB", FileType.Text},
                { ".VBP", FileType.Text},
                { ".VBPROJ", FileType.Text},
                { ".VBS", FileType.Text},
                { ".VCXPROJ", FileType.Text},
                { ".VMS", FileType.Text},
                { ".VOLT", FileType.Text},
                { ".VSH", FileType.Text},
                { ".VSMDI", FileType.Text},
                { ".VUE", FileType.Text},
                { ".WEBMANIFEST", FileType.Text},
                { ".WORKBOOK", FileType.Text},
                { ".XAML", FileType.Text},
                { ".XBL", FileType.Text},
                { ".XDL", FileType.Text},
                { ".XHT", FileType.Text},
                { ".XHTML", FileType.Text},
                { ".XIB", FileType.Text},
                { ".XLF", FileType.Text},
                { ".XLIFF", FileType.Text},
                { ".XML", FileType.Text},
                { ".XMTA", FileType.Text},
                { ".XOML", FileType.Text},
                { ".XPDL", FileType.Text},
                { ".XPROFILE", FileType.Text},
                { ".XSC", FileType.Text},
                { ".XSD", FileType.Text},
                { ".XSESSION", FileType.Text},
                { ".XSESSIONRC", FileType.Text},
                { ".XSL", FileType.Text},
                { ".XSLT", FileType.Text},
                { ".XUL", FileType.Text},
                { ".YAML", FileType.Text},
                { ".YASHRC", FileType.Text},
                { ".YASH_PROFILE", FileType.Text},
                { ".YML", FileType.Text},
                { ".ZLOGIN", FileType.Text},
                { ".ZLOGOUT", FileType.Text},
                { ".ZPROFILE", FileType.Text},
                { ".ZSH", FileType.Text},
                { ".ZSH-THEME", FileType.Text},
                { ".ZSHENV", FileType.Text},
                { ".ZSHRC", FileType.Text},

                // Unity
                { ".ANIM", FileType.Text},
                { ".ASMDEF", FileType.Text},
                { ".CONTROLLER", FileType.Text},
                { ".GIPARAMS", FileType.Text},
                { ".MAT", FileType.Text},
                { ".META", FileType.Text},
                { ".MIXER", FileType.Text},
                { ".OVERRIDECONTROLLER", FileType.Text},
                { ".PHYSICMATERIAL", FileType.Text},
                { ".PLAYABLE", FileType.Text},
                { ".PREFAB", FileType.Text},
                { ".SCENETEMPLATE", FileType.Text},
                { ".SHADERGRAPH", FileType.Text},
                { ".SHADERVARIANTS", FileType.Text},
                { ".SIGNAL", FileType.Text},
                { ".SPRITEATLAS", FileType.Text},
                { ".UNITY", FileType.Text},
                { ".USS", FileType.Text},
                { ".UXML", FileType.Text},

                // Binary

                { ".AVI", FileType.Binary},
                { ".BMP", FileType.Binary},
                { ".DLL", FileType.Binary},
                { ".DOC", FileType.Binary},
                { ".DOCX", FileType.Binary},
                { ".EXE", FileType.Binary},
                { ".GIF", FileType.Binary},
                { ".ICO", FileType.Binary},
                { ".ICNS", FileType.Binary},
                { ".IMG", FileType.Binary},
                { ".JEPG", FileType.Binary},
                { ".JPG", FileType.Binary},
                { ".MOV", FileType.Binary},
                { ".MP3", FileType.Binary},
                { ".MPEG", FileType.Binary},
                { ".PDF", FileType.Binary},
                { ".PNG", FileType.Binary},
                { ".PPT", FileType.Binary},
                { ".PPX", FileType.Binary},
                { ".PSD", FileType.Binary},
                { ".RAR", FileType.Binary},
                { ".TGA", FileType.Binary},
                { ".TIFF", FileType.Binary},
                { ".XLS", FileType.Binary},
                { ".XLSX", FileType.Binary},
                { ".ZIP", FileType.Binary}
            };
        }

        /// <summary>
        /// Builds the table of whole file names with no dot prefix; with the same case-insensitive
        /// comparer, "makefile" and "Dockerfile" both match, while "Makefile.am" does not match
        /// here and is left to its ".AM" extension.
        /// </summary>
        static Dictionary<string, FileType> InitializeWellKnownFileNames()
        {
            // The same Add-based initializer applies here, so a repeated name, even in another
            // letter case, throws when this table is first built.
            return new Dictionary<string, FileType>(StringComparer.OrdinalIgnoreCase)
            {
                { "MAKEFILE", FileType.Text },
                { "DOCKERFILE", FileType.Text }
            };
        }

        /// <summary>
        /// Both tables stay null until GetFileType first needs them; after that they are reused for
        /// every call and are not changed by the code here.
        /// </summary>
        static Dictionary<string, FileType> mWellKnownExtensions = null;
        static Dictionary<string, FileType> mWellKnownFileNames = null;
    }
}
