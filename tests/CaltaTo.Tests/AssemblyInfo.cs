using Xunit;

// The program's state (RoomInfo, Argument, the SDK's listener, the ini path) is static, so the
// test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
