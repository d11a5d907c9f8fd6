using Xunit;

// The engine is one global world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
