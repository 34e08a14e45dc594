using System;
using System.Collections.Generic;
using Polly;
using Polly.Retry;

namespace DeepSoundDesktop.Functions
{
    public static class PollyController
    {
        public static void RunRetryPolicyFunction(List<Func<System.Threading.Tasks.Task>> actionList, int retryCount = 4, int everySecond = 4)
        {
            AsyncRetryPolicy policy = Polly.Policy.Handle<Exception>().WaitAndRetryAsync(retryCount, i => TimeSpan.FromSeconds(everySecond));

            foreach (var action in actionList)
            {
                policy.ExecuteAsync(action);
            }
        }
    }
}
