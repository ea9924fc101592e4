using Tools;
using Xunit;

public class ProbeTests
{
    [Fact]
    public void Probe()
    {
        Assert.Equal("x", new ParameterMissingException("x").Message);
    }
}
