using Xunit;

// The app's localizer is one shared instance, so tests that change its language run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
