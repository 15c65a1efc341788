// Stand-in for the audio middleware's source of picker tree items, which keeps its items by object id; the parts
// only name the types.
using System.Collections.Generic;

public abstract class AkWwiseTreeDataSource
{
    public class TreeItems : Dictionary<System.Guid, AkWwiseTreeViewItem>
    {
    }
}
