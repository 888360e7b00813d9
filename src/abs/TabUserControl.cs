namespace MoreExcel.abs
{
    /// <summary>
    /// A task pane's control; the ribbon calls LoadContent each time the pane is shown.
    /// </summary>
    public interface TabUserControl
    {
        void LoadContent();
    }
}
