/*
 * Removes matching items in place and returns the same list, so calls can chain.
 */
namespace CustomerPortal.Client.Extensions;

public static class IListExtension
{
    public static List<T> RemoveWhere<T>(this List<T> input, Predicate<T> predicate)
    {
        input.RemoveAll(item => predicate(item));
        return input;
    }
}
