namespace PlasticGui
{
    /// <summary>
    /// What a GUI table shows in one cell: text, an icon, a text style and a color.
    /// </summary>
    public class PlasticTableCell
    {
        public enum ImageType
        {
            None,
            Repo,
            DeletedRepo,
            Repository = Repo,
            DeletedRepository = DeletedRepo
        }

        public enum StyleType
        {
            Default,
            Hyperlink,
            Bold,
            Small
        }

        public enum ColorType
        {
            Default,
            Disabled
        }

        public readonly string Text;
        public readonly ImageType Image;
        public readonly StyleType Style;
        public readonly ColorType Color;

        public PlasticTableCell(
            string text, ImageType image, StyleType style, ColorType color)
        {
            Text = text;
            Image = image;
            Style = style;
            Color = color;
        }
    }
}
