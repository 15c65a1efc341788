/*
 * Adds Wwise editor menu entries: a SoundBank ID conversion command under Assets/Wwise and Wwise
 * Help entries for Mac and Windows. AkDocHelper takes a platform name for opening docs and a
 * destination path for unzipping help.
 */
using System;
using UnityEditor;
using UnityEngine;
using Ak.Wwise.Api;

public class AkDocHelper
{
    public static void OpenDoc(string platform)
    {
    }

    public static void UnzipHelp(string DestPath)
    {
    }
}

static class AkWwiseIDConverter
{
	[MenuItem("Assets/Wwise/Convert Wwise SoundBank IDs", false, (int)AkWwiseMenuOrder.ConvertIDs)]
	public static void ConvertWwiseSoundBankIDs()
	{
	}
}

public class AkWwiseMenu_Mac
{
	[MenuItem("Help/Wwise Help/Mac", false, (int)AkWwiseHelpOrder.WwiseHelpOrder)]
	public static void OpenDoc()
	{
	}
}

public class AkWwiseMenu_Windows
{
	[MenuItem("Help/Wwise Help/Windows", false, (int)AkWwiseHelpOrder.WwiseHelpOrder)]
	public static void OpenDoc()
	{
	}
}
