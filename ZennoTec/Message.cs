namespace ZennoTec
{
    /// <summary>
    /// Command message passed between the uploader and a device's serial messages (see MessageDelegate).
    /// </summary>
    public class Message
    {
        public byte Cmd;
        public byte[] Data;
        public bool WaitForReplay;
    }
}
