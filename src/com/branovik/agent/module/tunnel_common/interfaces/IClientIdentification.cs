/*
 * Contract for getting and setting a client's UUID string.
 */
namespace com.branovik.agent.module.tunnel_common.interfaces
{
	
	public interface IClientIdentification
	{
		
		string getCLIENT_UUID();
		
		void  setCLIENT_UUID(string IN_clientUUID);
	}
}
