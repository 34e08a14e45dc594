/*
 * Runs several asynchronous actions at once, each retried separately under one shared Polly
 * policy, and finishes when all of them have finished.
 */
using System;
using System.Collections.Generic;
using Polly;
using Polly.Retry;

namespace DeepSoundDesktop.Functions
{
    public static class PollyController
    {
        public static async System.Threading.Tasks.Task RunRetryPolicyFunction(List<Func<System.Threading.Tasks.Task>> actionList, int retryCount = 4, int everySecond = 4)
        {
            // With the defaults, a failing action gets five attempts in all, with four seconds
            // between them; after the last failure its exception surfaces through WhenAll.
            AsyncRetryPolicy policy = Polly.Policy.Handle<Exception>().WaitAndRetryAsync(retryCount, i => TimeSpan.FromSeconds(everySecond));

            var tasks = new List<System.Threading.Tasks.Task>();
            foreach (var action in actionList)
            {
                tasks.Add(policy.ExecuteAsync(_ => action(), System.Threading.CancellationToken.None, true));
            }

            await System.Threading.Tasks.Task.WhenAll(tasks);
        }
    }
}
