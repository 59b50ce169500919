using System;

using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.util
{
    public sealed class WorkerThread : SupportClass.ThreadClass
    {
		private System.Object _lockObject = new System.Object();
        private long waitTime;
		private volatile bool terminated;
		private bool suspended;
		private ICommand command;
		private ThreadPool threadPool;
		
		public ICommand Command
		{
			set
			{
				command = value;
			}
		}
		public long WaitTime
		{
			get
			{
				return waitTime;
			}
		}

        public WorkerThread(ThreadPool IN_threadPool)
		{
			if (IN_threadPool == null)
			{
				throw new System.ArgumentNullException("Argument can not be null IN_threadPool");
			}
            threadPool = IN_threadPool;
			terminated = false;
			suspended = true;
			Start();
		}

        public override void  Run()
		{
			while (!terminated)
            {
				lock (_lockObject)
                {
					while (suspended)
                    {
						try
                        {
							System.Threading.Monitor.Wait(_lockObject);
						}
						catch (System.Exception e)
                        {
							SupportClass.WriteStackTrace(e, System.Console.Error);
						}
					}
				}
				if (terminated)
                {
					break;
				}
				try
                {
					command.execute();
				}
				catch (System.Exception)
                {
                    command.breakCommand();
				}
				command = null;
				suspended = true;
				waitTime = ((DateTime.Now.Ticks -621355968000000000) / 10000);
				threadPool.ThreadWait = this;
			}
		}

        public void terminate()
		{
			terminated = true;
		}

        public void resumeThread()
		{
			lock (_lockObject)
            {
				suspended = false;
				System.Threading.Monitor.Pulse(_lockObject);
			}
		}

        public void breakThread()
		{
			if (command != null)
            {
				command.breakCommand();
			}
		}

        public override System.String ToString()
		{
			if (command == null)
			{
				return "Worker Thread:idle";
			}
            
            Type cmdType = command.GetType();
			return "Worker Thread:" + (cmdType == null ? null : cmdType.ToString());
		}
	}
}
