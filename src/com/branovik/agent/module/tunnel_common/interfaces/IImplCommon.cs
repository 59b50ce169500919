/*
 * Common contract for a tunnel implementation: it exposes target identification, client
 * identification and tunnel properties, builds responses from raw sbyte buffers for a Session,
 * ends sessions locally, remotely or on both sides, and can be started and stopped.
 */
using System;
using com.branovik.agent.module.tunnel_common.http;
using com.branovik.ui.jrcc.tunnel.common.io;
using com.branovik.agent.module.tunnel_common.session;
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	using ClientIdentification = com.branovik.agent.module.tunnel_common.http.ClientIdentification;
	using TargetIdentification = com.branovik.agent.module.tunnel_common.http.TargetIdentification;
	using TunnelProperties = com.branovik.ui.jrcc.tunnel.common.io.TunnelProperties;
	using Session = com.branovik.agent.module.tunnel_common.session.Session;
	

	
	public interface IImplCommon
	{
		TargetIdentification TargetIdentification
		{
			get;
			
		}
		TunnelProperties PropertiesLoader
		{
			get;
			
		}
		ClientIdentification ClientIdentification
		{
			get;
			
		}
		/// <summary>
		/// Raw data arrives as a signed byte array together with a separate size argument, tied to
		/// the Session it belongs to.
		/// </summary>
		void  createResponse(sbyte[] buffer, int dataSize, Session session);
		
		void  endAllSession(Session session);
		
		void  endLocalSession(Session session);
		
		void  endRemoteSession(Session session);
		
		void  checkNextData(Session session);
		
		/// <summary>
		/// The queue is typed as a plain object, so implementers must cast it themselves.
		/// </summary>
		void  processResponse(System.Object queue);
		
		void  stop();
		
		void  start();
	}
}
