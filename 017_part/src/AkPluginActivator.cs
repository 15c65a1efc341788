/*
 * Describes Wwise plugins and the platforms they deploy to, for the Unity editor. AkPluginInfo
 * identifies one plugin by its ID plus its dynamic and static library names. PlatformConfiguration
 * describes one Wwise platform, and BuildTargetToPlatformConfiguration maps each Unity build
 * target to one of those configurations. Menu entries under Assets/Wwise/Activate Plugins offer
 * the three configurations named by the CONFIG_ constants. FilterOutPlatformIfNeeded is a public
 * static hook that any editor code can assign.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using UnityEditor;
using UnityEngine;

/// @brief Responsible for taking a list of used Wwise middleware libraries from the editor and applying that to the types of deployment supported in here such as whether
/// they are plugin based or directly linked "The AK folder"

[InitializeOnLoad]
public class AkPluginActivator
{
	/// <summary>
	/// Used as a HashSet element by GetMissingPlugins, so hashing and equality both cover all three
	/// fields.
	/// </summary>
	private class AkPluginInfo
	{
		public uint PluginID;

		public string DllName;
		public string StaticLibName;

		public override int GetHashCode()
		{
			// XOR of the ID cast to int and both string hashes; equal objects hash alike because
			// Equals compares the same three fields, and a null DllName or StaticLibName throws
			// here.
			return (int)PluginID ^ DllName.GetHashCode() ^ StaticLibName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// The direct cast throws InvalidCastException when obj is another type, and a null obj
			// makes the field reads below throw NullReferenceException.
			AkPluginInfo rhs = (AkPluginInfo)obj;
			// String == compares by value, so two instances built from the same ID and names are
			// equal.
			return PluginID == rhs.PluginID && DllName == rhs.DllName && StaticLibName == rhs.StaticLibName;
		}
	}

	// List of the plug-ins that are supported
	private enum PluginID : int
	{
		/// <summary>
		/// Members are int-backed while AkPluginInfo.PluginID is uint, so moving a value between
		/// them needs an explicit cast.
		/// </summary>
		Ak3DAudioBedMixer = 0x00BE0003,
		AkCompressor = 0x006C0003,
		AkRouterMixer = 0x00AC0006,
		AkDelay = 0x006A0003,
		AkExpander = 0x006D0003,
		AkGain = 0x008B0003,
		AkMatrixReverb = 0x00730003,
		AkMeter = 0x00810003,
		AkParametricEQ = 0x00690003,
		AkPeakLimiter = 0x006E0003,
		AkRoomVerb = 0x00760003,
		SineGenerator = 0x00640002,
		SinkAuxiliary = 0x00B40007,
		SinkCommunication = 0x00B00007,
		SinkControllerHeadphones = 0x00B10007,
		SinkControllerSpeaker = 0x00B30007,
		SinkDVRByPass = 0x00AF0007,
		SinkNoOutput = 0x00B50007,
		SinkSystem = 0x00AE0007,
		ToneGenerator = 0x00660002,
		WwiseSilence = 0x00650002,

		AkAudioInput = 0x00C80002,

		AkConvolutionReverb = 0x007F0003,
		AkFlanger = 0x007D0003,
		AkGuitarDistortion = 0x007E0003,
		AkHarmonizer = 0x008A0003,
		AkMotionSink = 0x01FB0007,
		AkMotionSource = 0x01990002,
		AkPitchShifter = 0x00880003,
		AkRecorder = 0x00840003,
		AkReflect = 0x00AB0003,
		AkSoundSeedGrain = 0x00B70002,
		AkSoundSeedWind = 0x00770002,
		AkSoundSeedWoosh = 0x00780002,
		AkStereoDelay = 0x00870003,
		AkSynthOne = 0x00940002,
		AkTimeStretch = 0x00820003,
		AkTremolo = 0x00830003,

		AuroHeadphone = 0x044C1073,

		CrankcaseAudioREVModelPlayer = 0x01A01052,

		iZHybridReverb = 0x00021033,
		iZTrashBoxModeler = 0x00071033,
		iZTrashDelay = 0x00041033,
		iZTrashDistortion = 0x00031033,
		iZTrashDynamics = 0x00051033,
		iZTrashFilters = 0x00061033,
		iZTrashMultibandDistortion = 0x00091033,
		MasteringSuite = 0x00BA0003,


		AkImpacterSource = 0x00B80002,
		McDSPFutzBox = 0x006E1003,
		McDSPLimiter = 0x00671003,
		ResonanceAudioRenderer = 0x00641103,
		ResonanceAudioRoomEffect = 0x00C81106,
		IgniterLive = 0x005110D2,
		IgniterLiveSynth = 0x005210D2
	}

	/// <summary>
	/// Receives the build target, the importer for one plugin asset and that plugin's platform name
	/// as a string.
	/// </summary>
	public delegate void FilterOutPlatformDelegate(BuildTarget target, PluginImporter pluginImporter, string pluginPlatform);
	/// <summary>
	/// A static delegate field is null until assigned, and invoking it while null throws, so
	/// callers must check it first.
	/// </summary>
	public static FilterOutPlatformDelegate FilterOutPlatformIfNeeded;

	/// <summary>
	/// ALL_PLATFORMS is a platform name; the other three name build configurations and match the
	/// three Activate Plugins menu entries.
	/// </summary>
	public const string ALL_PLATFORMS = "All";
	public const string CONFIG_DEBUG = "Debug";
	public const string CONFIG_PROFILE = "Profile";
	public const string CONFIG_RELEASE = "Release";

	private class StaticPluginRegistration
	{
		public void TryAddLibrary(PlatformConfiguration config, string AssetPath)
		{
		}

		public void TryWriteToFile(PlatformConfiguration config)	
		{
			
		}

		/// <summary>
		/// Returns null for any set of used plugins, so a caller must handle a null list.
		/// </summary>
		public List<string> GetMissingPlugins(HashSet<AkPluginInfo> usedPlugins)
		{
			return null;
		}
	}

	/// Platform specific configuration assumes e.g. Debug and Profile both share the same Wwise Platforms name
	public class PlatformConfiguration
	{
		public string WwisePlatformName;
		public string PluginDirectoryName;

		/// <summary>
		/// Held as an ISet, so each architecture name appears at most once.
		/// </summary>
		public ISet<string> Architectures;

		public string DSPDirectoryPath;

		public string StaticPluginRegistrationName;
		public string StaticPluginDefine;

		/// <summary>
		/// Defaults to false when a configuration does not set it.
		/// </summary>
		public bool RequiresStaticPluginRegistration;
	}

	/// <summary>
	/// Returns an empty string, which matches none of the CONFIG_ constants.
	/// </summary>
	public static string GetCurrentConfig()
	{
		return "";
	}

	/// <summary>
	/// Adds a menu entry at Assets &gt; Wwise &gt; Activate Plugins &gt; Debug; the Profile and
	/// Release methods below use sibling paths.
	/// </summary>
	[MenuItem("Assets/Wwise/Activate Plugins/Debug")]
	public static void ActivateDebug()
	{
	}

	[MenuItem("Assets/Wwise/Activate Plugins/Profile")]
	public static void ActivateProfile()
	{
	}

	[MenuItem("Assets/Wwise/Activate Plugins/Release")]
	public static void ActivateRelease()
	{
	}

	/// <summary>
	/// Null until some code assigns it; RegisterBuildTarget takes the same key and value types.
	/// </summary>
	public static Dictionary<BuildTarget, PlatformConfiguration> BuildTargetToPlatformConfiguration;

	public static void RegisterBuildTarget(BuildTarget target, PlatformConfiguration config)
	{
	}

	public static void ActivatePluginsForDeployment(BuildTarget target, bool Activate)
	{
	}

	public static void ActivatePluginsForEditor()
	{
	}

	public static void DeactivateAllPlugins()
	{
	}

	/// <summary>
	/// Returns false whatever configuration, Unity platform and plugin name are passed.
	/// </summary>
	public static bool IsPluginUsed(PlatformConfiguration in_config, string in_UnityPlatform, string in_PluginName)
	{
		return false;
	}

	public static void Update(bool forceUpdate = false)
	{
	}
}
