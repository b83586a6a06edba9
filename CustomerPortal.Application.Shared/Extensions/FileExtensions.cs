using System.ComponentModel;
using System.Reflection;

namespace CustomerPortal.Application.Shared.Extensions;

public static class FileExtensions
{
    /// <summary>
    /// The [Description] text of an enum value, or its name when it has none.
    /// </summary>
    public static string GetDescription(this System.Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
