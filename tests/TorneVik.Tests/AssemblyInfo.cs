using Xunit;

// FCRC32's static digests share one instance and FCoreUtil's log handlers are static, so the
// tests must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
