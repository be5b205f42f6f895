using Xunit;

// Tests change this process's environment (temp folder, registry): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
