using System.ComponentModel;

namespace CustomerPortal.Application.Shared.Enum;

/// <summary>
/// The kind of a confirmation dialog; the description is its CSS modifier.
/// </summary>
public enum DialogTypes
{
    [Description("success")] Success,
    [Description("error")] Error,
    [Description("information")] Information,
    [Description("warning")] Warning
}

/// <summary>
/// A user's role; the ids are those the server's roles carry.
/// </summary>
public enum Role
{
    Admin = 1,
    User = 2,
    SuperAdmin = 3
}

/// <summary>
/// Which text an EditArea edits; the name is reported back with the new text.
/// </summary>
public enum EditAreaTypes
{
    Title,
    Description
}
