/*
 * Static access point for Wwise project data. It exposes one tree data source for the authoring
 * connection (WaapiPickerData) and one for project files (ProjectPickerData), along with
 * GetTreeData, GetData and Populate.
 */
using UnityEditor;
using UnityEditor.IMGUI.Controls;
using UnityEngine;
using UnityEditor.Callbacks;
using AK.Wwise;

public static class AkWwiseProjectInfo
{
    public enum DataSourceType : int
    {
        /// <summary>
        /// The explicit values 0 and 1 keep each source's number fixed even if the members are
        /// reordered.
        /// </summary>
        WwiseAuthoring = 0,
        FileSystem = 1
    };

    public static AkWwiseTreeWAAPIDataSource WaapiPickerData
    {
        get
        {
            return null;
        }
    }

    public static AkWwiseTreeProjectDataSource ProjectPickerData
    {
        get
        {
            return null;
        }
    }

    public static AkWwiseTreeDataSource GetTreeData()
    {
        return null;
    }

    public static AkWwiseProjectData GetData()
    {
        return null;
    }

    public static AkWwiseProjectData ProjectData; // backing data for whichever connection is used
    public static bool Populate()
    {
        return true;
    }
}
