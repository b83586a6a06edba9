/*
 * Maps a role id to CSS classes for a role pill, adding an admin or super-admin modifier; null or
 * unknown ids get the plain class.
 */
using CustomerPortal.Application.Shared.Enum;

namespace CustomerPortal.Client.Extensions;
public static class StyleExtension
{
    public static string GetRoleStyle(int? roleId) => roleId switch
    {
        (int)Role.User => "RoleStylePill",
        (int)Role.Admin => "RoleStylePill RoleStylePill__Admin",
        (int)Role.SuperAdmin => "RoleStylePill RoleStylePill__SuperAdmin",
        _ => "RoleStylePill"
    };

}
