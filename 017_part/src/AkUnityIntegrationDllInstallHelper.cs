#if UNITY_EDITOR
using System.Collections.Generic;
using System.IO;

public class AkUnityAssetsInstaller
{
	public string[] m_arches;
	protected string m_assetsDir;

	protected List<string> m_excludes;

	protected string m_platform;
	protected string m_pluginDir;

	public static bool CopyFileToDirectory(string srcFilePath, string destDir)
	{
		return true;
	}

	public static bool OverwriteFile(string srcFilePath, string destFilePath)
	{
		return true;
	}

	public static void MoveFileToDirectory(string srcFilePath, string destDir)
	{
	}

	public static bool RecursiveCopyDirectory(DirectoryInfo srcDir, DirectoryInfo destDir, List<string> excludeExtensions = null)
	{
		return true;
	}
}

public class AkUnityPluginInstallerBase : AkUnityAssetsInstaller
{
	public bool InstallPluginByConfig(string config)
	{
		return true;
	}

	public virtual bool InstallPluginByArchConfig(string arch, string config)
	{
		return true;
	}

	protected string GetPluginSrcPathByConfig(string config)
	{
		return "";
	}

	protected string GetPluginSrcPathByArchConfig(string arch, string config)
	{
		return "";
	}

	protected virtual string GetPluginDestPath(string arch)
	{
		return "";
	}
}

public class AkUnityPluginInstallerMultiArchBase : AkUnityPluginInstallerBase
{
	protected override string GetPluginDestPath(string arch)
	{
		return "";
	}
}
#endif // #if UNITY_EDITOR
