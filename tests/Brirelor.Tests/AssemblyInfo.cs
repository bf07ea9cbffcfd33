using Xunit;

// The program's services are process-wide (Properties.Settings, its user.config, the service container
// and the message hub), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
