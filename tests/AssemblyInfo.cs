using Xunit;

// NorriFenClient shares one static channel, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
