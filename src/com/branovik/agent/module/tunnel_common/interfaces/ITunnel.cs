/*
 * Contract exposing a tunnel's identifier, checks for started and stopped, and the time it was
 * last updated.
 */
using System;
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	
	public interface ITunnel
	{
		
		TunnelID TunnelID
		{
			get;
			
		}
		bool isStarted();
		bool isStopped();

		DateTime LastUpdated
		{
			get;
			
		}

    }
}
