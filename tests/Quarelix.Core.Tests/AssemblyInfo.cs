using Xunit;

// WinForms under Mono wants one UI thread: no parallel test runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
