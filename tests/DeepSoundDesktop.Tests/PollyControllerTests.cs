using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeepSoundDesktop.Functions;
using Xunit;

namespace DeepSoundDesktop.Tests;

public class PollyControllerTests
{
    /// <summary>An action that throws on its first calls, then succeeds.</summary>
    private sealed class FailingAction(int failures)
    {
        public int Calls;
        public bool Succeeded;

        public Task Run()
        {
            if (Interlocked.Increment(ref Calls) <= failures)
                throw new InvalidOperationException("not yet");
            Succeeded = true;
            return Task.CompletedTask;
        }
    }

    // RunRetryPolicyFunction starts its actions without awaiting them, so the tests wait for the
    // calls to settle before they look at them.
    private static async Task RunUntilSettled(int retryCount, params FailingAction[] actions)
    {
        PollyController.RunRetryPolicyFunction(actions.Select(a => (Func<Task>)a.Run).ToList(), retryCount, 0);

        var last = -1;
        while (last != actions.Sum(a => Volatile.Read(ref a.Calls)))
        {
            last = actions.Sum(a => Volatile.Read(ref a.Calls));
            await Task.Delay(200);
        }
    }

    [Fact]
    public async Task Runs_every_action_and_retries_a_failing_one_until_it_succeeds()
    {
        var flaky = new FailingAction(failures: 2);
        var steady = new FailingAction(failures: 0);

        await RunUntilSettled(4, flaky, steady);

        Assert.True(flaky.Succeeded);
        Assert.True(steady.Succeeded);
    }

    [Fact]
    public async Task Gives_up_after_the_retry_count()
    {
        var failing = new FailingAction(failures: 100);

        await RunUntilSettled(2, failing);

        Assert.Equal(1 + 2, failing.Calls);
    }
}
