namespace Veltario.Licensing
{
    /// <summary>
    /// Base64 text for binary data, under the IBinaryDataFormat name that the key and licence
    /// formats use.
    /// </summary>
    public class Base64Format : Base64Encoder
    {
    }
}
