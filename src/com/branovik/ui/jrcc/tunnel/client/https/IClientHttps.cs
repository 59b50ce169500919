/*
 * HTTPS client contract built on IClientCommon: it reports whether the client is active, records
 * whether it is registered with the server, and exposes its log4net logger.
 */
using log4net;
using System.Net.Sockets;

namespace com.branovik.ui.jrcc.tunnel.client.https
{
	using IClientCommon = com.branovik.ui.jrcc.tunnel.client.common.IClientCommon;
	
	
	public interface IClientHttps:IClientCommon
	{
		bool isActive();
		
		void  setRegisteredWithServer(bool registrationWithServer);
		
		log4net.ILog getLogger();
	}
}
