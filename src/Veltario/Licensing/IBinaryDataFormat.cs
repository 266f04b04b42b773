/*
 * Converts between raw bytes and their string form, in either direction.
 */
namespace Veltario.Licensing
{
    public interface IBinaryDataFormat
    {
        string Format(byte[] data);

        byte[] Parse(string data);
    }
}
