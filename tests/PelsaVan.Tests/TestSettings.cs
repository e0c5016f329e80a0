using Xunit;

// Console redirection and Windows Forms under Mono want one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
