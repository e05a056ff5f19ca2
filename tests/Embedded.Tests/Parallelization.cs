using Xunit;

// The XDOP core is one engine per process (a singleton with static transport and certificate
// settings), so the test classes that reach it run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
