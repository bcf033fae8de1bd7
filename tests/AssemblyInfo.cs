using Xunit;

// The program's classes use relative folders (log/, profiles/, app/) and the reader stand-in reads
// its environment, so tests that change the working directory or the environment run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
