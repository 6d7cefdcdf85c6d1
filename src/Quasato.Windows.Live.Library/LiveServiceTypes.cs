namespace Quasato.Windows.Live.Library
{
    /// <summary>
    /// The Windows Live services a sign-in URL can lead to. Mail and Photo are the names the
    /// client and the web part use for Email and PhotoGallery.
    /// </summary>
    public enum LiveServiceTypes
    {
        Email,
        SkyDrive,
        Calendar,
        PhotoGallery,
        Mail = Email,
        Photo = PhotoGallery
    }
}
