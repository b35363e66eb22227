/*
 * Declares a contract for IPC servers with only a Dispose method.
 */
namespace Melmevo.SatGen.API
{
    public interface ISatGenIPCServer
    {
        public void Dispose();
    }
}
