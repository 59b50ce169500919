/*
 * Contract for a command that can be executed and also interrupted through breakCommand.
 */
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	
	public interface ICommand
	{
		
		void  execute();
		
		void  breakCommand();
	}
}
