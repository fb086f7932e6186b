/*
 * Runs an async or plain action over each element of a sequence with bounded concurrency. Every
 * element is posted into one Dataflow ActionBlock, which is then completed and awaited. Both
 * overloads share that block and one rule for the default degree of parallelism.
 */
using System.Threading.Tasks.Dataflow;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Dataflow;

    public static class CollectionExtensions
    {
        public static async Task ParallelForEach<T>(
            this IEnumerable<T> elements, Func<T, Task> action, int parallelism = -1)
        {
            // Null or empty input returns at once, before the action is checked, so a null action
            // with no elements does not throw.
            if (elements == null || !elements.Any())
                return;
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var block = new ActionBlock<T>(
                async d => { await action(d); },
                new ExecutionDataflowBlockOptions
                {
                    MaxDegreeOfParallelism = ConditionDegreeOfParallelism(parallelism)
                });

            foreach (var element in elements)
            {
                block.Post(element);
            }
            // Complete must follow the last Post or Completion never finishes; awaiting it
            // rethrows an exception raised by the action.
            block.Complete();
            await block.Completion;
        }

        public static async Task ParallelForEach<T>(this IEnumerable<T> elements, Action<T> action, int parallelism = -1)
        {
            await elements.ParallelForEach(f =>
            {
                action(f);
                return Task.CompletedTask;
            }, parallelism);
        }
      
        /// <summary>
        /// Ensures a sane degree of parallelism when negative parallelism is given.
        /// </summary>
        private static int ConditionDegreeOfParallelism(int degreeOfParallelism)
        {
            // Zero or negative input picks max(8, cores minus 1): 4 cores gives 3, which is raised
            // to 8, while 16 cores gives 15.
            if (degreeOfParallelism > 0) return degreeOfParallelism;
            var totalCores = (Environment.ProcessorCount - 1);
            return (Math.Max(8, Math.Max(2, totalCores)));
        }
    }
}
