namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// What installing a product does in the drawing.
    /// </summary>
    public enum UpdateActions
    {
        Insert,
        Update,
        Replace,
        Remove
    }
}
