// The engine stand-in, the game's statics and the finder threads are one per process.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
