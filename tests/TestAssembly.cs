using Xunit;

// The engine stand-in keeps one scene and one frame clock for the process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
