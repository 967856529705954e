using Xunit;

// The core keeps state in static classes (settings, sync, jobs), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
