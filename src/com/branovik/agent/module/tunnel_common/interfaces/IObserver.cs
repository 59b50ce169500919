/*
 * Observer side of the observer pattern, where update carries no data.
 */
using System;
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	public interface IObserver
	{
		
		void  update();
	}
}
