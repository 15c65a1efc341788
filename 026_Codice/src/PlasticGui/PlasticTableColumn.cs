namespace PlasticGui
{
    /// <summary>
    /// A column of a GUI table: its header, width, how its cells are drawn, and (Type) how its
    /// values compare when the table is sorted by it.
    /// </summary>
    public class PlasticTableColumn
    {
        public enum Render
        {
            Text,
            IconAndText
        }

        public enum Type
        {
            String,
            Date,
            Number,
            RepositoryName,
            SecurityMember,
            ConfigurationItem,
            ConfigurationStatus
        }

        public readonly string Name;
        public readonly int Width;
        public readonly Render RenderType;

        public PlasticTableColumn(string name, int width, Render renderType)
        {
            Name = name;
            Width = width;
            RenderType = renderType;
        }
    }
}
