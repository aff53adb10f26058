using Xunit;

// The programs share one install folder (out/) and its files beside them, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
