// The component tests share two cores; run them one at a time so their waits stay short.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
