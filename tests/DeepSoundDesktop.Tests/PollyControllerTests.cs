using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DeepSoundDesktop.Functions;
using Xunit;

namespace DeepSoundDesktop.Tests;

public class PollyControllerTests
{
    // RunRetryPolicyFunction starts its actions without awaiting them, so the test waits for the
    // calls to settle before it counts them.
    private static async Task<int> CountCalls(int failures, int retryCount)
    {
        var calls = 0;
        var actions = new List<Func<Task>>
        {
            () =>
            {
                if (Interlocked.Increment(ref calls) <= failures)
                    throw new InvalidOperationException("not yet");
                return Task.CompletedTask;
            }
        };

        PollyController.RunRetryPolicyFunction(actions, retryCount, 0);

        var last = -1;
        while (last != Volatile.Read(ref calls))
        {
            last = Volatile.Read(ref calls);
            await Task.Delay(200);
        }
        return last;
    }

    [Fact]
    public async Task Retries_a_failing_action_until_it_succeeds()
    {
        Assert.Equal(3, await CountCalls(failures: 2, retryCount: 4));
    }

    [Fact]
    public async Task Gives_up_after_the_retry_count()
    {
        Assert.Equal(1 + 2, await CountCalls(failures: 100, retryCount: 2));
    }
}
