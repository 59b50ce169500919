/*
 * Extends IImplCommon for the client side with a call that starts a session on an accepted
 * TcpClient.
 */
using System.Net.Sockets;

namespace com.branovik.ui.jrcc.tunnel.client.common
{
	using IImplCommon = com.branovik.agent.module.tunnel_common.interfaces.IImplCommon;
	
	
	public interface IClientCommon : IImplCommon
    {
		void  startSession(TcpClient clientAccepting);
	}
}
