using System;
using Xunit;
public class SmokeTest { [Fact] public void Runs() { Assert.Equal("all", Environment.GetEnvironmentVariable("MONO_IOMAP")); Assert.NotNull(Environment.GetEnvironmentVariable("ProgramFiles(x86)")); } }
