using System;
using System.Collections.Generic;

namespace com.branovik.agent.module.tunnel_common.session
{
    /// <summary>The sessions of the tunnel, by complete session UUID.</summary>
    public class SessionManager
    {
        private static readonly SessionManager instance = new SessionManager();

        private Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private DateTime lastUpdated = DateTime.Now;
        private volatile bool closeAllSessionsMessageReceived;

        private SessionManager()
        {
        }

        public static SessionManager Instance
        {
            get
            {
                return instance;
            }
        }

        public void putSession(Session session)
        {
            lock (sessions)
            {
                sessions[session.SessionUUID] = session;
                lastUpdated = DateTime.Now;
            }
        }

        public Session getSession(string sessionUUID)
        {
            lock (sessions)
            {
                Session session;
                sessions.TryGetValue(sessionUUID, out session);
                return session;
            }
        }

        public bool sessionExists(string sessionUUID)
        {
            lock (sessions)
            {
                return sessions.ContainsKey(sessionUUID);
            }
        }

        /// <summary>Removes the session and closes the application's connection.</summary>
        public void removeSession(Session session)
        {
            lock (sessions)
            {
                sessions.Remove(session.SessionUUID);
                lastUpdated = DateTime.Now;
            }
            session.close();
        }

        public void Update()
        {
            lock (sessions)
            {
                lastUpdated = DateTime.Now;
            }
        }

        /// <summary>A copy of the sessions, safe to walk while sessions are removed.</summary>
        public List<Session> SessionList
        {
            get
            {
                lock (sessions)
                {
                    return new List<Session>(sessions.Values);
                }
            }
        }

        public int SessionCount
        {
            get
            {
                lock (sessions)
                {
                    return sessions.Count;
                }
            }
        }

        public DateTime LastUpdated
        {
            get
            {
                lock (sessions)
                {
                    return lastUpdated;
                }
            }
        }

        public bool CloseAllSessionsMessageReceived
        {
            get
            {
                return closeAllSessionsMessageReceived;
            }
            set
            {
                closeAllSessionsMessageReceived = value;
            }
        }
    }
}
