// Stand-in for Microsoft.SharePoint, part of the SharePoint server (a host program that cannot be
// had here): only the context, site and user members that the project reads. Current is null
// until whoever plays SharePoint's part (the example host page, a test) sets it.
namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public static SPContext Current { get; set; }

        public SPWeb Web { get; set; }
    }

    public class SPWeb
    {
        public SPUser CurrentUser { get; set; }
    }

    public class SPUser
    {
        public string LoginName { get; set; }

        public string Email { get; set; }
    }
}
