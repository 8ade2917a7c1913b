namespace Elronia
{
    /// <summary>
    /// Positions of the main tabs whose badge counts are updated by index (chats are tab 0).
    /// </summary>
    public enum TabbedPageIndex
    {
        EmailPage = 1,
    }
}
