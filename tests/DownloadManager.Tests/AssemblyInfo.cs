using Xunit;

// Proxy.WebProxy and Defaults are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
