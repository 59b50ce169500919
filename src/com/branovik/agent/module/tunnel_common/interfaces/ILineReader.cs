/*
 * Contract for reading lines from a settable stream and reporting the delimiter that ended the
 * last line.
 */
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	using System.IO;
	

	public interface ILineReader
	{
		
		/// <summary>
		/// This property has no getter, so callers can only assign the stream.
		/// </summary>
		System.IO.Stream InputStream
		{
			set;
			
		}
		int LastDelimiter
		{
			get;
			
		}
		int LastDelimiterSize
		{
			get;
			
		}
		string LastDelimiterString
		{
			get;
			
		}
		string readLine();
	}
}
