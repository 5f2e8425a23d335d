using Xunit;

// The engine stand-in (EngineLoop, Input, Resources) and Futile, FLoc and FInputManager keep
// static state, so the tests must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
