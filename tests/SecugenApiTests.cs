/*
 * Checks that Errors.Resolve gives the message for a known code and a fixed fallback for an
 * unknown one.
 */
using SecugenApi;
using Xunit;

public class SecugenApiTests
{
    [Fact]
    public void ResolveDaElMensajeDelCodigoOErrorDesconocido()
    {
        Assert.Equal("Device not found", Errors.Resolve(55));
        Assert.Equal("Error desconocido", Errors.Resolve(999));
    }
}
