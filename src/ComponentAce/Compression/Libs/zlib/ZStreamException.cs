using System;
namespace ComponentAce.Compression.Libs.zlib
{
	/// <summary>
	/// Derives from IOException, so handlers for stream I/O failures catch it too.
	/// </summary>
	public class ZStreamException:System.IO.IOException
	{
		public ZStreamException():base()
		{
		}
		
		// created because jvm does'nt do it
		public ZStreamException(System.String s):base(s)
		{
		}
	}
}
