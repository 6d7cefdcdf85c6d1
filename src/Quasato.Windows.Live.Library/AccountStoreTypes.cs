namespace Quasato.Windows.Live.Library
{
    /// <summary>
    /// Where the web part looks up the user's Windows Live ID.
    /// </summary>
    public enum AccountStoreTypes
    {
        ActiveDirectory,
        SharePoint
    }
}
