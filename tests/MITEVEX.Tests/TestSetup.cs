using Xunit;

// The host plays one phone for the whole process (one main loop, one app): tests that start it
// must run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
