/*
 * Declares the callback signature that hands a received byte array to its handler.
 */
namespace JalraRen
{
    public delegate void DelegateData(byte[] rxdata);
}
