/*
 * Keeps one set of upload parameters as private fields behind public properties, and each setter
 * ends with a call to the single internal listener. No setter validates its value or compares it
 * with the old one, so any value of the property's type is accepted. Setting several properties in
 * a row raises one notification per assignment, and each call sees only the values set so far.
 */
namespace FenriTro
{
    /// <summary>
    /// Upload settings. Every setter stores the value first and then calls configChangedDelegate,
    /// so the listener reads the new value.
    /// </summary>
    public class Config
    {
        private bool _EraseLogIsVisible = true;
        /// <summary>
        /// The two info addresses have no initializer, so they start at zero, the C# default for
        /// uint; every field below is initialized explicitly.
        /// </summary>
        private uint _InfoAddressFw;
        private uint _InfoAddressBld;
        private uint _PacketSize = 38;
        private byte _SubdeviceId = 0;
        private ushort _ProductId = 0;
        private uint _CntHexLinesToWrite = 100;
        private uint _MsgDataLen = 5;
        /// <summary>
        /// An empty array, not null, so readers can take Length before a signature is set.
        /// </summary>
        private byte[] _Signature = new byte[] { };
        /// <summary>
        /// Wait values are uint milliseconds, so none can be negative; 10000 here is ten seconds,
        /// and the 1000 below is one second.
        /// </summary>
        private uint _WaitForInitTimeoutMs = 10000; 
        private uint _WaitAfterFinishMs = 1000;
        private uint _WaitAfterInitMs = 0;
        private uint _WaitAfterWriteMs=0;
        private uint _WaitAfterSendHexLineMs=0;
        /// <summary>
        /// Same default as HexFileUtility.ProcesorType.
        /// </summary>
        private HexFileUtility.eProcesorType _ProcesorType = HexFileUtility.eProcesorType.eTexas;
       
        /// <summary>
        /// The delegate carries no arguments, so a listener cannot tell which property changed and
        /// must read back whatever it needs on every call.
        /// </summary>
        internal delegate void ConfigChangedDelegate();
        /// <summary>
        /// Set by base_Uploader. The null checks cover a Config with no listener. It fires even
        /// when a value is unchanged.
        /// </summary>
        internal ConfigChangedDelegate configChangedDelegate;

        /// <summary>
        /// An enum setter does no range check, so an integer cast to eProcesorType outside ePIC32,
        /// eTexas and eAtSam is stored as given.
        /// </summary>
        public HexFileUtility.eProcesorType ProcesorType
        {
            get { return _ProcesorType; }
            set
            {
                // The listener runs synchronously inside the setter, on the caller's thread; if it
                // throws, the exception leaves the setter with the new value already stored.
                _ProcesorType = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }

        public uint InfoAddressFw
        {
            get { return _InfoAddressFw; }
            set
            {
                _InfoAddressFw = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }
        public uint PacketSize
        {
            get { return _PacketSize; }
            set
            {
                _PacketSize = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }
        public uint CntHexLinesToWrite
        {
            get { return _CntHexLinesToWrite; }
            set
            {
                _CntHexLinesToWrite = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }
        public uint MsgDataLen
        {
            get { return _MsgDataLen; }
            set
            {
                _MsgDataLen = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }

        public uint InfoAddressBld
        {
            get { return _InfoAddressBld; }
            set
            {
                _InfoAddressBld = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }


        /// <summary>
        /// Held as a byte, while HexFileUtility.GetAppId returns subdeviceId as a ushort, so
        /// copying that result here needs a cast that keeps only the low eight bits: 0x0102 becomes
        /// 0x02.
        /// </summary>
        public byte SubdeviceId
        {
            get { return _SubdeviceId; }
            set
            {
                _SubdeviceId = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }

        /// <summary>
        /// A ushort, the same width as the productId that HexFileUtility.GetAppId returns, so that
        /// value fits here without truncation.
        /// </summary>
        public ushort ProductId
        {
            get { return _ProductId; }
            set
            {
                _ProductId = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }
        /// <summary>
        /// The setter stores the caller's array reference, not a copy, so later edits to that array
        /// change the signature here without a notification.
        /// </summary>
        public byte[] Signature
        {
            get { return _Signature; }
            set
            {
                _Signature = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }
        public uint WaitForInitTimeoutMs
        {
            get { return _WaitForInitTimeoutMs; }
            set
            {
                _WaitForInitTimeoutMs = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }

        public uint WaitAfterWriteMs
        {
            get { return _WaitAfterWriteMs; }
            set
            {
                _WaitAfterWriteMs = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }
        public uint WaitAfterSendHexLineMs
        {
            get { return _WaitAfterSendHexLineMs; }
            set
            {
                _WaitAfterSendHexLineMs = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }
        public uint WaitAfterInitMs
        {
            get { return _WaitAfterInitMs; }
            set
            {
                _WaitAfterInitMs = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }
        public uint WaitAfterFinishMs
        {
            get { return _WaitAfterFinishMs; }
            set
            {
                _WaitAfterFinishMs = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }


        /// <summary>
        /// The listener maps this onto BindingData.EraseLogVisibility.
        /// </summary>
        public bool EraseLogIsVisible
        {
            get { return _EraseLogIsVisible; }
            set 
            {
                _EraseLogIsVisible = value;
                if (configChangedDelegate != null)
                    configChangedDelegate();
            }
        }

    }
}
