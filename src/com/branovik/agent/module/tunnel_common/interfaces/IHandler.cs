/*
 * Contract for a startable handler that takes TunnelData through add, forwards data to an
 * application and reports whether that worked, and shuts down.
 */
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	using com.branovik.agent.module.tunnel_common.session;
	public interface IHandler
	{
		
		void  start();
		
		bool  isStarted();
		
		void  add(TunnelData tunnelData);
		
		bool  sendToApplication(TunnelData data);
		
		void  shutdown();
	}
}
