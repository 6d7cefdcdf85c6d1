/*
 * Resolves a user's email address from Active Directory. It strips any domain prefix from the
 * credential string and parses a semicolon-separated key=value configuration for the domain, an
 * optional bind account and the attributes to check. It then binds a PrincipalContext and looks
 * the user up through ExtendedUserPrincipal. Each listed attribute is read in order, and the first
 * value containing the given domain text is returned. Every failure path, including bad input and
 * directory exceptions, yields an empty string instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices.AccountManagement;

namespace Quasato.Windows.Live.Security
{
    public class ActiveDirectoryEmailSecurity : ISecurityProvider
    {
        public string GetWindowsLiveID(object credentials, string configuration, string windowslivedomain)
        {
            string[] lCredentialsArray;
            string lUsername;

            string[] lConfigArray;
            string lDomain;
            string lAdminusername;
            string lAdminPassword;

            List<string> lProperties;

            if (credentials != null && credentials is string)
            {
                lCredentialsArray = ((string)credentials).Split('\\');
                lUsername = string.Empty;
                if (lCredentialsArray.Length == 2)
                    lUsername = lCredentialsArray[1];
                else
                    lUsername = lCredentialsArray[0];

                lConfigArray = configuration.Split(';');

                // A configuration with no semicolon is rejected outright, even if it holds one
                // valid entry.
                if (lConfigArray.Length >= 2)
                {
                    lDomain = string.Empty;
                    lAdminusername = string.Empty;
                    lAdminPassword = string.Empty;
                    lProperties = new List<string>();

                    foreach (string itm in lConfigArray)
                    {
                        // Keys are matched case-insensitively. A segment whose value itself
                        // contains '=' splits into more than two parts and is skipped.
                        if (itm.Split('=').Length == 2)
                        {
                            string[] lConfigitem = itm.Split('=');
                            if (lConfigitem[0].ToUpper() == "DOMAIN")
                                lDomain = lConfigitem[1];
                            else if (lConfigitem[0].ToUpper() == "USER")
                                lAdminusername = lConfigitem[1];
                            else if (lConfigitem[0].ToUpper() == "PASSWORD")
                                lAdminPassword = lConfigitem[1];
                            else if (lConfigitem[0].ToUpper() == "PROPERTY")
                            {
                                // For example, PROPERTY=mail,otherMailbox adds both names in that
                                // order, and they are tried in that order below.
                                string[] properties = lConfigitem[1].Split(',');
                                foreach (string hProp in properties)
                                {
                                    lProperties.Add(hProp);
                                }
                            }
                        }
                    }

                    PrincipalContext ctx = null;
                    try
                    {
                        // Explicit credentials are used only when both USER and PASSWORD are
                        // non-empty; otherwise the context binds as the current process identity.
                        if (lAdminusername != string.Empty && lAdminPassword != string.Empty)
                        {
                            ctx = new PrincipalContext(ContextType.Domain, lDomain, lAdminusername, lAdminPassword);
                        }
                        else
                        {
                            ctx = new PrincipalContext(ContextType.Domain, lDomain);
                        } 
                    }
                    catch
                    {
                        return string.Empty;
                    }

                    if (ctx != null)
                    {
                        using (ctx)
                        try
                        {
                            using (ExtendedUserPrincipal lPrincipal = ExtendedUserPrincipal.FindByIdentity(ctx, lUsername))
                            if (lPrincipal != null)
                            {
                                foreach (string prop in lProperties)
                                {
                                    string lEmail = lPrincipal.GetExtendedValue<string>(prop);
                                    if (lEmail != null && lEmail.ToUpper().Contains(windowslivedomain.ToUpper()))
                                        return lEmail;
                                }
                                return string.Empty;
                            }
                            else
                                return string.Empty;
                        }
                        catch
                        {
                            return string.Empty;
                        }
                    }
                    else
                    return string.Empty;

                }
                else
                    return string.Empty;
            }
            else
                return string.Empty;
        }
    }
}
