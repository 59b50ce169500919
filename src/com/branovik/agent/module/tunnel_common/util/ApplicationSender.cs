/*
 * Queues writes of byte buffers to output streams and runs one of them per execute call, as an
 * ICommand. addApplicationSendRecord enqueues a record with the stream, buffer, client and
 * session. execute dequeues the oldest record, writes its whole buffer to its stream, and then
 * calls checkNextData on the client with that session. Both methods lock _lockObject, so an add
 * waits while a write is in progress.
 */
using System;
using System.IO;
using log4net;
using System.Collections;

using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.agent.module.tunnel_common.session;

namespace com.branovik.agent.module.tunnel_common.util
{
    public class ApplicationSender :ICommand
    {
        private System.Object _lockObject = new System.Object();
        private Queue bufferQueue;
        /// <summary>
        /// Set to true in the constructor; no other code shown here assigns it.
        /// </summary>
        private bool applicationSenderReady;

        /// <summary>
        /// Static, so each new instance replaces the logger used by every instance.
        /// </summary>
        private static ILog Logger;

        public ApplicationSender(ILog log)
        {
            bufferQueue = new Queue();
            applicationSenderReady = true;
            Logger = log;
        }

        public bool isApplicationSenderReady
        {
            get
            {
                return applicationSenderReady;
            }
        }

        public virtual void addApplicationSendRecord(Stream IN_outputStream, sbyte[] IN_buffer, IImplCommon IN_iClient, Session IN_session) 
        {
		    lock (_lockObject)
            {
			    ApplicationSendRecord sendRecord = new ApplicationSendRecord(IN_outputStream, IN_buffer, IN_iClient, IN_session);
			    bufferQueue.Enqueue(sendRecord);
		    }
	    }

        public virtual void execute()
        {
            ApplicationSendRecord sendRecord = null;

            try
            {
                lock (_lockObject)
                {
                    // Queue.Dequeue throws InvalidOperationException when the queue is empty. That
                    // exception is caught below, and because sendRecord is still null, nothing is
                    // logged.
                    sendRecord = (ApplicationSendRecord)bufferQueue.Dequeue();

                    if (sendRecord != null) 
                    {
                        sbyte[] buffer = sendRecord.Buffer;
                        sendRecord.OutputStream.Write(SupportClass.ToByteArray(buffer), 0, buffer.Length);
                        sendRecord.getiClient().checkNextData(sendRecord.Session);
                    }
                }
            }
            catch (Exception)
            {
                // Write or checkNextData failures log the session UUID and whether its socket is
                // connected. The record is not put back in the queue.
                if (sendRecord != null)
                {
                    Logger.Error(" *** ERROR: Failed to write data to TCP socket because: Session UUID" +
                                  sendRecord.Session.SessionUUID + " Session's socket is:" + sendRecord.Session.Socket.Connected.ToString());
                }
            }
        }

        public virtual void breakCommand()
        {
        }
    }
}
