// The host stand-in keeps one UI, one project and one event hub per process, as the host does.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
