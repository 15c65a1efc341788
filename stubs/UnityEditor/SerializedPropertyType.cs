// Stand-in for the editor's kinds of serialized fields.
namespace UnityEditor
{
    public enum SerializedPropertyType
    {
        Generic,
        Integer,
        Boolean,
        Float,
        String,
        ObjectReference
    }
}
