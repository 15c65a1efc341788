/// <summary>
/// Stars collected so far; static, so the count carries across scene loads.
/// </summary>
public partial class UIManager
{
    public static int countStar;
}
