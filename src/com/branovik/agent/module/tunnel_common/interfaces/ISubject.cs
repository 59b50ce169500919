/*
 * Observer subject contract for registering, removing one or all observers, and notifying them.
 */
using System;
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	
	public interface ISubject
	{
		
		void  notify();
		
		void  register(IObserver observer);
		
		void  removeObservers();
		
		void  removeObserver(IObserver observer);
	}
}
