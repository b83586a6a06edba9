/*
 * Builds a case-insensitive text filter over an IQueryable at run time from a list of property
 * names, so one search text can match several string columns. The parts are joined with OrElse
 * into an expression tree, which Where receives without compiling it, so a query provider can
 * translate it.
 */
using System.Linq.Expressions;

namespace CustomerPortal.Application.Shared.Extensions;

public static class QueryableExtensions
{
    /// <summary>
    /// Keeps the items where any of the named text properties contains the text, ignoring case.
    /// An empty text keeps every item.
    /// </summary>
    public static IQueryable<T> Search<T>(this IQueryable<T> source, string[] propertyNames, string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || propertyNames.Length == 0)
        {
            return source;
        }

        var item = Expression.Parameter(typeof(T), "item");
        var contains = typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string), typeof(StringComparison) })!;
        Expression? any = null;
        foreach (var name in propertyNames)
        {
            // Expression.Property throws when T has no property of that name, and a property that
            // is not a string fails the null comparison below.
            var property = Expression.Property(item, name);
            var match = Expression.AndAlso(
                Expression.NotEqual(property, Expression.Constant(null, typeof(string))),
                Expression.Call(property, contains, Expression.Constant(text.Trim()), Expression.Constant(StringComparison.OrdinalIgnoreCase)));
            // Example: names {"Name","Email"} and text " ab " give item => (item.Name != null &&
            // item.Name.Contains("ab", OrdinalIgnoreCase)) || (item.Email != null &&
            // item.Email.Contains("ab", OrdinalIgnoreCase)).
            any = any is null ? match : Expression.OrElse(any, match);
        }

        return source.Where(Expression.Lambda<Func<T, bool>>(any!, item));
    }
}
