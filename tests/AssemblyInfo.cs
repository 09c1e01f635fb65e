using Xunit;

// The library's managers are singletons that share state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
