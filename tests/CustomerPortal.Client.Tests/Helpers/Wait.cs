namespace CustomerPortal.Client.Tests.Helpers;

public static class Wait
{
    /// <summary>
    /// Waits up to five seconds for a condition that background work makes true.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }
}
