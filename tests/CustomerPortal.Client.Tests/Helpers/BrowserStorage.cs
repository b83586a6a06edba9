/*
 * Emulates the browser's localStorage for bUnit tests by registering one invocation handler per
 * localStorage call. Each handler reads from or writes to the dictionary the caller passes in, so
 * that dictionary both seeds what components load and records what they store.
 */
using Bunit;
using Microsoft.JSInterop.Infrastructure;

namespace CustomerPortal.Client.Tests.Helpers;

/// <summary>
/// Answers the browser's localStorage calls from a dictionary of raw stored strings.
/// </summary>
public static class BrowserStorage
{
    public static void Emulate(BunitJSInterop js, Dictionary<string, string> storage)
    {
        js.AddInvocationHandler(new Handler<string?>("localStorage.getItem", args => storage.GetValueOrDefault((string)args[0]!)));
        js.AddInvocationHandler(new Handler<bool>("localStorage.hasOwnProperty", args => storage.ContainsKey((string)args[0]!)));
        // setItem and removeItem are registered with isVoid so they count as void-result handlers;
        // the value the lambda produces is not used as a result.
        js.AddInvocationHandler(new Handler<IJSVoidResult>("localStorage.setItem", args => storage[(string)args[0]!] = (string)args[1]!, isVoid: true));
        js.AddInvocationHandler(new Handler<IJSVoidResult>("localStorage.removeItem", args => storage.Remove((string)args[0]!), isVoid: true));
    }

    private sealed class Handler<T> : JSRuntimeInvocationHandlerBase<T>
    {
        private readonly Func<IReadOnlyList<object?>, object?> _answer;
        private readonly bool _isVoid;

        /// <summary>
        /// Each handler matches invocations only by their identifier, whatever the arguments are.
        /// </summary>
        public Handler(string identifier, Func<IReadOnlyList<object?>, object?> answer, bool isVoid = false)
            : base(invocation => invocation.Identifier == identifier, false) => (_answer, _isVoid) = (answer, isVoid);

        public override bool IsVoidResultHandler => _isVoid;

        protected override Task<T> HandleAsync(JSRuntimeInvocation invocation) =>
            Task.FromResult(_answer(invocation.Arguments) is T result ? result : default!);
    }
}
