// Stand-in for System.DirectoryServices.AccountManagement (Microsoft's library, not part of
// Mono), with only the members that the project calls. It hands the work on to a real directory
// server over LDAP through Mono's Novell.Directory.Ldap client. A context's name is the server as
// host[:port]; its search base is the first naming context in the server's RootDSE; a user name
// is found by uid and bound with its DN and password, else the context reads anonymously. An
// identity is matched on uid or cn. The object class and RDN prefix attributes are accepted but
// not applied, since the directory's people are inetOrgPerson entries.
using System;
using System.Collections.Generic;
using Novell.Directory.Ldap;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public class PrincipalContext : IDisposable
    {
        private string _host;
        private int _port = 389;
        private string _container;
        private string _userdn;
        private string _password;

        public PrincipalContext(ContextType contextType, string name)
            : this(contextType, name, null, null)
        {
        }

        /// <summary>
        /// Reads the search base from the server and checks the user's password by binding; an
        /// unreachable server, an unknown user or a wrong password throws.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name, string userName, string password)
        {
            string[] server = name.Split(':');
            _host = server[0];
            if (server.Length > 1) _port = int.Parse(server[1]);
            LdapConnection connection = Connect();
            try
            {
                LdapEntry rootdse = Search(connection, "", LdapConnection.SCOPE_BASE, "(objectClass=*)", new string[] { "namingContexts" })[0];
                _container = rootdse.getAttribute("namingContexts").StringValueArray[0];
                if (userName != null)
                {
                    List<LdapEntry> users = Search(connection, _container, LdapConnection.SCOPE_SUB, "(uid=" + Escape(userName) + ")", null);
                    if (users.Count != 1) throw new InvalidOperationException("No single directory user " + userName + ".");
                    connection.Bind(LdapConnection.Ldap_V3, users[0].DN, password);
                    _userdn = users[0].DN;
                    _password = password;
                }
            }
            finally
            {
                connection.Disconnect();
            }
        }

        internal List<LdapEntry> Search(string filter)
        {
            LdapConnection connection = Connect();
            try
            {
                return Search(connection, _container, LdapConnection.SCOPE_SUB, filter, null);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        private LdapConnection Connect()
        {
            LdapConnection connection = new LdapConnection();
            connection.Connect(_host, _port);
            if (_userdn != null) connection.Bind(LdapConnection.Ldap_V3, _userdn, _password);
            return connection;
        }

        /// <summary>
        /// Reads every result, so that no reply is still arriving when the connection closes.
        /// </summary>
        private static List<LdapEntry> Search(LdapConnection connection, string searchbase, int scope, string filter, string[] attributes)
        {
            List<LdapEntry> entries = new List<LdapEntry>();
            LdapSearchResults results = connection.Search(searchbase, scope, filter, attributes, false);
            while (results.hasMore()) entries.Add(results.next());
            return entries;
        }

        /// <summary>
        /// Escapes a value for an LDAP filter (RFC 4515).
        /// </summary>
        internal static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// Each call opens and closes its own connection, so nothing is held open to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Principal : IDisposable
    {
        private LdapEntry _entry;

        protected Principal(PrincipalContext context)
        {
        }

        /// <summary>
        /// The principal whose uid or cn is the identity, made as principalType; null when none
        /// matches, and an exception when several do.
        /// </summary>
        protected static Principal FindByIdentityWithType(PrincipalContext context, Type principalType, string identityValue)
        {
            string value = PrincipalContext.Escape(identityValue);
            List<LdapEntry> found = context.Search("(|(uid=" + value + ")(cn=" + value + "))");
            if (found.Count == 0) return null;
            if (found.Count > 1) throw new InvalidOperationException("More than one principal matches " + identityValue + ".");
            Principal principal = (Principal)Activator.CreateInstance(principalType, context);
            principal._entry = found[0];
            return principal;
        }

        /// <summary>
        /// The attribute's values; empty when the principal does not have it.
        /// </summary>
        protected object[] ExtensionGet(string attributeName)
        {
            LdapAttribute attribute = _entry == null ? null : _entry.getAttribute(attributeName);
            return attribute == null ? new object[0] : (object[])attribute.StringValueArray;
        }

        /// <summary>
        /// The entry is read when the principal is found; no connection stays open to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context)
            : base(context)
        {
        }

        /// <summary>
        /// A new user not yet saved to the directory; nothing in the project saves one.
        /// </summary>
        public UserPrincipal(PrincipalContext context, string samAccountName, string password, bool enabled)
            : base(context)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DirectoryRdnPrefixAttribute : Attribute
    {
        public DirectoryRdnPrefixAttribute(string rdnPrefix)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DirectoryObjectClassAttribute : Attribute
    {
        public DirectoryObjectClassAttribute(string objectClass)
        {
        }
    }
}
