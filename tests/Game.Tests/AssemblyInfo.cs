// The engine stand-in keeps static state (objects, time, scenes): the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
