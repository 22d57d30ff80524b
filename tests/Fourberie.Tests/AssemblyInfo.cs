using Xunit;

// The module keeps its state in static fields and the host is one per process, as in the game:
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
