using Xunit;
public class SmokeTests { [Fact] public void Units() { Assert.Equal(FGLOBAL.inch.to_native(1), FGLOBAL.mm.to_native(25.4)); } }
