using Xunit;

// The parts' tests start services, stand-ins and SQLite files of their own; they run one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
