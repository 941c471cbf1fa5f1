namespace XmlWin.Controls
{
    /// <summary>
    /// Common surface of the input boxes that a form reads and writes back.
    /// </summary>
    public interface IControl
    {
        bool Modified { get; set; }
        bool EnterIsTab { get; set; }
    }
}
