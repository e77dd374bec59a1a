using Xunit;

// The engine stand-in is one global world, as Unity is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
