namespace JalraRen.TCP3500_H048G
{
	/// <summary>
	/// Device that responded on the bus: its address, FW revision and selection flag
	/// </summary>
	public class ConnectedDevice
	{
		public string sAddress { get; set; }
		/// <summary>
		/// The revision is held as a raw 16-bit value.
		/// </summary>
		public ushort uiFwRevision { get; set; }
		public bool bSelected { get; set; }
	}
}
