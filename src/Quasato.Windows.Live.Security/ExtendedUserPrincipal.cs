/*
 * Extends UserPrincipal so that any directory attribute of a user object can be read by name. The
 * class attributes bind it to "user" objects, and its FindByIdentity returns this subtype so that
 * GetExtendedValue is available on the result.
 */
using System.DirectoryServices.AccountManagement;

namespace Quasato.Windows.Live.Security
{
    [DirectoryRdnPrefix("CN")]
    [DirectoryObjectClass("user")]
    public class ExtendedUserPrincipal : UserPrincipal
    {
        public ExtendedUserPrincipal(PrincipalContext context) : base(context)
        {
        }

        public ExtendedUserPrincipal(PrincipalContext context,string samAccountName, string password, bool enabled) : base(context, samAccountName, password, enabled)
        {
        }


        new public static ExtendedUserPrincipal FindByIdentity(PrincipalContext context, string identityvalue)
        {
            return (ExtendedUserPrincipal)UserPrincipal.FindByIdentityWithType(context, typeof(ExtendedUserPrincipal), identityvalue);
        }

        public valuetype GetExtendedValue<valuetype>(string valuename)
        {
            object[] hValue = base.ExtensionGet(valuename);

            // Only the first value of a multi-valued attribute is used. A string request falls
            // back to ToString, and any other type mismatch or missing attribute gives the default
            // value.
            if (hValue != null && hValue.Length > 0 && hValue[0].GetType() == typeof(valuetype))
            {
                return (valuetype)hValue[0];
            }
            else if (hValue != null && hValue.Length > 0 && typeof(valuetype) == typeof(string))
            {
                return (valuetype)(object)hValue[0].ToString();
            }
            else return default(valuetype);
        }
    }
}
