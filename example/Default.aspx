<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Quasato.Windows.Live.Library" %>
<%@ Register TagPrefix="live" Namespace="Quasato.Windows.Live.WebParts" Assembly="Quasato.Windows.Live.WebParts" %>
<script runat="server">
    // This page plays SharePoint's part for the web part, and no more.
    protected override void OnInit(EventArgs e)
    {
        // The signed-in user, as Windows sign-in would set it: ?user=DOMAIN\name
        string user = Request.QueryString["user"] ?? string.Empty;
        Context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(user), new string[0]);
        // The SharePoint site user, when asked for with ?email=
        SPContext.Current = Request.QueryString["email"] == null ? null :
            new SPContext { Web = new SPWeb { CurrentUser = new SPUser { LoginName = user, Email = Request.QueryString["email"] } } };
        // An editor's choice of access (?AccessType=Server), as SharePoint applies a part's stored properties.
        if (Request.QueryString["AccessType"] != null)
            Part.AccessType = (SSOAuthenticationMethods)Enum.Parse(typeof(SSOAuthenticationMethods), Request.QueryString["AccessType"]);
        base.OnInit(e);
    }

    // Mono's WebPart.Direction is not implemented, so the part's child controls are rendered here,
    // as a web part zone's chrome would render them. They are read through Control, since Mono's
    // Part hides Controls behind a second collection of its own.
    protected override void Render(HtmlTextWriter writer)
    {
        foreach (Control control in ((Control)Part).Controls) control.RenderControl(writer);
    }
</script>
<live:LiveEDUPart ID="Part" runat="server" AccessType="Direct" AccountStore="SharePoint"
    LiveEDUImageURL="images/liveedu.png" MailImageURL="images/tag-mail.png" SkyDriveImageURL="images/skydrive.png" />
