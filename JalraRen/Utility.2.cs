/*
 * Declares delegates for address-and-id callbacks and byte-array data.
 */
namespace JalraRen
{
    public delegate void CallBusDelegate(int address, int id);
    public delegate void DelegateData(byte[] rxdata);
}
