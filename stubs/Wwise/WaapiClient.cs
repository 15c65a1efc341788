// Stand-in for the audio middleware's authoring API namespace, which 017's menu file imports; nothing of it is
// called.
namespace Ak.Wwise.Api
{
    public class WaapiClient
    {
    }
}
