#if UNITY_EDITOR

public class AkUnityIntegrationBuilderBase
{
	protected string m_assetsDir;
	protected string m_assetsPluginsDir;

	protected string m_buildScriptDir;
	protected string m_buildScriptFile;

	protected string m_platform;
	protected string m_shell;
	protected string m_wwiseSdkDir;

	public void BuildByConfig(string config, string arch)
	{
	}

	protected virtual string GetProcessArgs(string config, string arch)
	{
		return "";
	}

	protected virtual bool PreBuild()
	{
		return false;
	}
}
#endif // #if UNITY_EDITOR
