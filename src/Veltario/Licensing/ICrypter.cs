/*
 * Signs byte data and checks a signature against that data.
 */
namespace Veltario.Licensing
{
    public interface ICrypter
    {
        byte[] Sign(byte[] data);

        bool Verify(byte[] data, byte[] signature);
    }
}
