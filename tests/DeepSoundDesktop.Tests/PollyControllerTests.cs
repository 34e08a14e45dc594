/*
 * Tests PollyController.RunRetryPolicyFunction with actions that throw a set number of times and
 * then succeed. The first test checks three things: every listed action runs, a failing action is
 * called again until it succeeds, and each of those calls sees the synchronization context that
 * was current when the run started. The second test checks that once the retry count is used up,
 * the last exception reaches the awaiting caller.
 */
using System;
using System.Collections.Generic;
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
        public readonly List<SynchronizationContext> Contexts = new();

        public Task Run()
        {
            lock (Contexts) Contexts.Add(SynchronizationContext.Current);
            // Interlocked keeps the count exact even if calls overlap. With failures = 2, calls 1
            // and 2 throw and call 3 sets Succeeded.
            if (Interlocked.Increment(ref Calls) <= failures)
                throw new InvalidOperationException("not yet");
            Succeeded = true;
            return Task.CompletedTask;
        }
    }

    /// <summary>Stands for a screen's UI thread: work posted to it runs with it as the current context.</summary>
    private sealed class CallerContext : SynchronizationContext
    {
        /// <summary>
        /// The base Post queues the callback to the thread pool. Setting this context as current
        /// before running it lets FailingAction record it, so work resumed through this context can
        /// be told apart from plain pool threads.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) =>
            base.Post(_ => { SetSynchronizationContext(this); d(state); }, null);
    }

    [Fact]
    public async Task Runs_every_action_and_retries_a_failing_one_in_the_callers_context_until_it_succeeds()
    {
        var flaky = new FailingAction(failures: 2);
        var steady = new FailingAction(failures: 0);
        var caller = new CallerContext();

        var previous = SynchronizationContext.Current;
        // The caller's context is installed only while RunRetryPolicyFunction is being called, so
        // the function can capture it only from that synchronous start. The finally block then
        // restores the test thread's previous context.
        SynchronizationContext.SetSynchronizationContext(caller);
        Task run;
        try
        {
            run = PollyController.RunRetryPolicyFunction(new List<Func<Task>> { flaky.Run, steady.Run }, 4, 1);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
        await run;

        Assert.True(flaky.Succeeded);
        Assert.True(steady.Succeeded);
        // Two failures and then a success make 3 calls, which stays within the retry count of 4.
        Assert.Equal(3, flaky.Calls);
        Assert.All(flaky.Contexts, context => Assert.Same(caller, context));
    }

    [Fact]
    public async Task Gives_up_after_the_retry_count_and_hands_the_last_failure_to_the_caller()
    {
        var failing = new FailingAction(failures: 100);

        await Assert.ThrowsAsync<InvalidOperationException>(() => PollyController.RunRetryPolicyFunction(new List<Func<Task>> { failing.Run }, 2, 0));

        // A retry count of 2 allows the first attempt plus two retries, so there are 3 calls
        // before the exception is passed on.
        Assert.Equal(1 + 2, failing.Calls);
    }
}
