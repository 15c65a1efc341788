using System.Linq;
using System.Reflection;
using UnityEditor;
using Xunit;

public class MenuOrderTests
{
    [Fact]
    public void MenuItemsStandWhereTheOrderEnumsPlaceThem()
    {
        var items = typeof(AkWwisePicker).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .SelectMany(m => m.GetCustomAttributes<MenuItem>())
            .ToDictionary(a => a.menuItem, a => a.priority);

        Assert.Equal((int)AkWwiseWindowOrder.WwisePicker, items["Window/Wwise Picker"]);
        Assert.Equal((int)AkWwiseMenuOrder.ConvertIDs, items["Assets/Wwise/Convert Wwise SoundBank IDs"]);
        Assert.Equal((int)AkWwiseHelpOrder.WwiseHelpOrder, items["Help/Wwise Help/Mac"]);
        Assert.Equal((int)AkWwiseHelpOrder.WwiseHelpOrder, items["Help/Wwise Help/Windows"]);
    }
}
