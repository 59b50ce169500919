/*
 * Subject side that pairs with IObserver: observers can be registered, removed one at a time or
 * all at once, and notified.
 */
using System;
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	
	public interface ISubject
	{
		
		void  notify1();
		
		void  register1(IObserver observer);
		
		void  removeObservers1();
		
		void  removeObserver1(IObserver observer);
	}
}
