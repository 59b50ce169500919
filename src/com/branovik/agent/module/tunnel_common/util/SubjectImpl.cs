using System.Collections;

using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.util
{
    public class SubjectImpl : ISubject
    {
        private IList observersList;

        /// <summary>Get the list of observers that registerd themselves to this component.</summary>
        public virtual IList Observers
        {
            get
            {
                return observersList;
            }
        }

        /// <summary>A constructor.</summary>
        public SubjectImpl()
        {
            observersList = new System.Collections.ArrayList();
        }

        /// <summary>Use this method to notify all observers. 
        /// One notification sends one update message which causes one update process in all observers.</summary>
        public virtual void notify()
        {
            lock (observersList.SyncRoot)
            {
                int observersNumber = observersList.Count;
                for (int i = 0; i < observersNumber; i++)
                {
                    IObserver observer = (IObserver)observersList[i];
                    try
                    {
                        observer.update();
                    }
                    catch (System.Exception e)
                    {
                        SupportClass.WriteStackTrace(e, System.Console.Error);
                    }
                }
            }
        }

        /// <summary>Use this method to register an observer.</summary>
        /// <param name="observer">An observer that registers it self to receive update messages sent by this class.</param>
        public virtual void register(IObserver observer)
        {
            lock (observersList.SyncRoot)
            {
                observersList.Add(observer);
            }
        }

        /// <summary>Removes all observers from the internal list of observers.</summary>
        public virtual void removeObservers()
        {
            lock (observersList.SyncRoot)
            {
                observersList.Clear();
            }
        }

        /// <summary>Removes an observer from the internal list of observers.</summary>
        /// <param name="observer">An observer to be removed from the list.</param>
        public virtual void removeObserver(IObserver observer)
        {
            lock (observersList.SyncRoot)
            {
                observersList.Remove(observer);
            }
        }
    }
}
