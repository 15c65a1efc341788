/*
 * Static helpers over AkWwiseTreeViewItem trees: copying one root's tree under another, flattening
 * a tree into a TreeItems list, sorting, and GUID lookup over either an item sequence or a
 * TreeItems collection.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.IMGUI.Controls;
using UnityEngine;
using UnityEditor.Callbacks;
using AK.Wwise;

public static class TreeUtility
{
    public static void CopyTree(AkWwiseTreeViewItem sourceRoot, AkWwiseTreeViewItem destRoot)
    {
    }

    /// <summary>
    /// result is passed by ref, so the method can replace the caller's TreeItems instance, not only
    /// add to it.
    /// </summary>
    public static void TreeToList(AkWwiseTreeViewItem root, ref AkWwiseTreeDataSource.TreeItems result)
    {
    }

    // The sort is needed if the tree data comes from a flat list.
    public static void SortTreeIfNecessary(AkWwiseTreeViewItem rootElement)
    {
    }

    //------------------------------------------------------------------------------------------
    // Utility
    public static AkWwiseTreeViewItem FindByGuid(IEnumerable<AkWwiseTreeViewItem> data, System.Guid guid)
    {
        return null;
    }

    /// <summary>
    /// Same lookup taking the TreeItems type; both overloads return null.
    /// </summary>
    public static AkWwiseTreeViewItem FindByGuid(AkWwiseTreeDataSource.TreeItems data, System.Guid guid)
    {
        return null;
    }
}
