using Xunit;

// The game keeps its state in statics (GameSettings, Fonts, SharedHandles, the input singleton),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
