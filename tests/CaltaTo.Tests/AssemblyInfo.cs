using Xunit;

// The program's state (RoomInfo, Argument, the SDK's listener) is static: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
