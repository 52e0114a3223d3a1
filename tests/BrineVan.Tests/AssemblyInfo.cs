using Xunit;

// The program keeps its state in static classes (Globals, Bon.AES_KEY), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
