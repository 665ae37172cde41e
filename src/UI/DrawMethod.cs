namespace Quarelix.Core.UI
{
    /// <summary>
    /// How text is measured and drawn: Graphics.MeasureString/DrawString or TextRenderer (GDI).
    /// </summary>
    public enum DrawMethod
    {
        Graphics,
        TextRenderer
    }
}
