/*
 * Pool of WorkerThread objects that run queued ICommand objects. addCommand appends to commandList
 * and forceCommand prepends to it. doIt then hands the head command to the most recently added
 * waiting thread, or creates a thread while fewer than maxCount are running. A finished worker
 * returns through the ThreadWait setter, which moves it back to waiting and dispatches the next
 * command. As an IObserver, every tenth update call trims threads that have waited longer than
 * maxSleep, down toward startCount.
 */
using System;
using System.Collections;

using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.util
{
    public class ThreadPool : IObserver
    {
        private System.Object _lockObject = new System.Object();
        private ArrayList waitingThreadList;
		private ArrayList runningThreadList;
		private ArrayList commandList;

		private bool stopped;

		private int maxThreadCount;
		private int maxCount;
		private int startCount;

		private int maxSleep = 30000;
		private int tickCount;

		private bool slowStopped;

        private bool threadPoolReady;

		/// <summary>
		/// Called with a worker that has finished its command. If the pool is stopped, the worker
		/// is terminated and resumed instead of being put back in the waiting list.
		/// </summary>
		public virtual WorkerThread ThreadWait
		{
			set
			{
				lock (_lockObject)
				{
					runningThreadList.Remove(value);
					if (stopped)
					{
						value.terminate();
						value.resumeThread();
						return ;
					}
					waitingThreadList.Insert(waitingThreadList.Count, value);
					doIt();
				}
			}
		}
		public virtual int RunningThreadCount
		{
			get
			{
				return runningThreadList.Count;
			}
		}
		public virtual int WaitingThreadCount
		{
			get
			{
				return waitingThreadList.Count;
			}
		}
		public virtual int CommandCount
		{
			get
			{
				return commandList.Count;
			}
		}

        /// <summary>
        /// threadCount sets the number of threads created up front, the running limit and the trim
        /// floor.
        /// </summary>
        public ThreadPool(int threadCount)
		{
			if (threadCount <= 0)
			{
				throw new Exception("Invalid argument was provided. thread count can not be <= 0");
			}
			maxCount = threadCount;
			startCount = threadCount;
			init(threadCount);
            threadPoolReady = true;
		}

        /// <summary>
        /// Defaults: 25 threads created up front and at most 100 running at once.
        /// </summary>
        public ThreadPool()
		{
			maxCount = 100;
			startCount = 25;
			init(25);
            threadPoolReady = true;
		}

        public bool isThreadPoolReady
        {
            get
            {
                return threadPoolReady;
            }
        }

        /// <summary>
        /// Unlike the other constructors, this one leaves threadPoolReady false.
        /// </summary>
        public ThreadPool(int start, int max)
		{
			maxCount = max;
			startCount = start;
			init(start);
		}

        private void  init(int threadCount)
		{
			waitingThreadList = new System.Collections.ArrayList();
			runningThreadList = new System.Collections.ArrayList();
			commandList = new System.Collections.ArrayList();
			// High-water mark of running threads, starting at half the initial count (e.g. 12 for
			// 25) and raised in doIt.
			maxThreadCount = threadCount / 2;
			for (int i = 0; i < threadCount; i++)
			{
				try
				{
					waitingThreadList.Add(new WorkerThread(this));
				}
				catch (System.Exception e)
				{
					SupportClass.WriteStackTrace(e, System.Console.Error);
				}
			}
		}

        /// <summary>
        /// The caller must hold _lockObject and make sure at least one command and one waiting
        /// thread exist.
        /// </summary>
        private void executeCommand()
		{
			ICommand c = (ICommand) commandList[0];
			commandList.RemoveAt(0);
			// Takes the last waiting thread, so the most recently returned thread is reused first.
			// Older threads stay at the front of the list, where checkElapsedTime looks for idle
			// ones.
			WorkerThread wt = (WorkerThread) waitingThreadList[waitingThreadList.Count - 1];
			waitingThreadList.RemoveAt(waitingThreadList.Count - 1);
			runningThreadList.Insert(runningThreadList.Count, wt);
			wt.Command = c;
			wt.resumeThread();
		}

        private void doIt()
		{
			lock (_lockObject)
			{
				if (commandList.Count == 0)
				{
					// After slowStop, the pool stops itself once no command is queued and no
					// thread is running. Monitor locks are reentrant, so calling stop while
					// holding the lock works.
					if (slowStopped && runningThreadList.Count == 0)
					{
						stop();
					}
					return ;
				}
				
				if (waitingThreadList.Count > 0)
				{
					executeCommand();
				}
				else if (runningThreadList.Count < maxCount)
				{
					try
					{
						waitingThreadList.Insert(waitingThreadList.Count, new WorkerThread(this));
					}
					catch (System.Exception e)
					{
						SupportClass.WriteStackTrace(e, System.Console.Error);
					}
					executeCommand();
				}
				else
				{
					// At maxCount running threads, the command stays queued until a thread returns
					// through ThreadWait.
					return ;
				}
				
				int count = runningThreadList.Count;
				if (count > maxThreadCount)
				{
					maxThreadCount = count;
				}
			}
		}

        public virtual void addCommand(ICommand command)
		{
			lock (_lockObject)
			{
				if (command == null)
				{
					throw new System.ArgumentNullException("Argument can not be null command");
				}
				commandList.Insert(commandList.Count, command);
				doIt();
			}
		}
		
		public virtual void forceCommand(ICommand command)
		{
			lock (_lockObject)
			{
				if (command == null)
				{
					throw new System.ArgumentNullException("Argument can not be null command");
				}
				commandList.Insert(0, command);
				doIt();
			}
		}

        public virtual void slowStop()
		{
			slowStopped = true;
			doIt();
		}

        public virtual void stop()
		{
			lock (_lockObject)
			{
				if (stopped)
				{
					return ;
				}
				stopped = true;
				while (waitingThreadList.Count != 0)
				{
					WorkerThread wt = (WorkerThread) waitingThreadList[0];
					waitingThreadList.RemoveAt(0);
					wt.terminate();
					wt.resumeThread();
				}
				while (runningThreadList.Count != 0)
				{
					WorkerThread wt = (WorkerThread) runningThreadList[0];
					runningThreadList.RemoveAt(0);
					// Running threads are only broken here. When one later returns through
					// ThreadWait, the stopped flag makes that path terminate it.
					wt.breakThread();
				}
			}
		}

        public virtual void update()
		{
			tickCount++;
			// The tenth call runs the idle check, which resets tickCount to 0.
			if (tickCount == 10)
			{
				checkElapsedTime();
			}
		}

        private bool hasEnoughThreads()
		{
			lock (_lockObject)
			{
				// True while the total number of threads exceeds startCount, e.g. 26 > 25.
				// Trimming stops once the total is back down to startCount.
				return (runningThreadList.Count + waitingThreadList.Count) > startCount;
			}
		}

        private void checkElapsedTime()
		{
			lock (_lockObject)
			{
				tickCount = 0;
				for (int i = 0; i < waitingThreadList.Count; )
				{
					if (!hasEnoughThreads())
					{
						return ;
					}
					
					WorkerThread wt = (WorkerThread) waitingThreadList[i];
					long wait = wt.WaitTime;
					// A thread is kept if its WaitTime is within maxSleep (30000 ms) of the
					// current time. The list is ordered oldest first, so the first such thread
					// ends the scan.
					if (((DateTime.Now.Ticks - 621355968000000000) / 10000) - wait <= maxSleep)
					{
						break;
					}
					wt.terminate();
					wt.resumeThread();
					// i is not advanced because RemoveAt shifts the next thread into index i.
					waitingThreadList.RemoveAt(i);
				}
			}
		}
		
		public virtual System.String dump()
		{
			lock (_lockObject)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder(2048);
				sb.Append(" [pool run/wait]:" + runningThreadList.Count.ToString() + ":" + waitingThreadList.Count.ToString() + " [command]:" + commandList.Count.ToString());
				for (int i = 0; i < runningThreadList.Count; i++)
				{
					sb.Append(",");
					sb.Append(runningThreadList[i]);
				}
				sb.Append(commandList);
				return sb.ToString();
			}
		}
		
		public override System.String ToString()
		{
			return " [pool run/wait]:" + runningThreadList.Count.ToString() + ":" + waitingThreadList.Count.ToString() + " [command]:" + commandList.Count.ToString() + "";
		}

        /// <summary>
        /// This one-argument overload always throws; only the parameterless update is supported.
        /// </summary>
        public virtual void update(System.Object argument)
        {
            throw new System.Exception("Currently no operations are being supported for this method in this call: ");
        }
	}
}
