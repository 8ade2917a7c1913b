using Xunit;

// The app keeps its state in statics (App.User, App.ElroniaDB, ChatManager, Application.Current) and its data under
// HOME, as one phone does; so the test classes run one after another, never side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
