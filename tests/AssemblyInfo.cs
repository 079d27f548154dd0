using Xunit;

// The agent tests start web apps of their own (nginx and mono-fastcgi-server4 on 127.0.0.1): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
