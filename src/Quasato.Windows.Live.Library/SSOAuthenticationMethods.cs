namespace Quasato.Windows.Live.Library
{
    /// <summary>
    /// Server goes through the middle tier SSO server; Direct (Client in SSOClient) goes straight
    /// to the credential service with a certificate.
    /// </summary>
    public enum SSOAuthenticationMethods
    {
        Server,
        Direct,
        Client = Direct
    }
}
