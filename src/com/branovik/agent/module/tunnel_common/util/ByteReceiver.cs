/*
 * Reads an input stream in a loop on whichever thread runs execute. Each chunk is queued and
 * registered observers are notified, one chunk at a time. Observers take chunks through Buffer and
 * read DataSize for the byte count of the latest read. The loop ends when a read returns zero or
 * less, or fails with anything but a socket timeout. execute then sets State to 1 and notifies
 * once more. Observer handling is delegated to a SubjectImpl, and breakCommand closes the stream.
 */
using System;
using System.IO;
using System.Collections;
using System.Net.Sockets;

using log4net;

using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.util
{
    public sealed class ByteReceiver : ICommand, ISubject
    {
        private Stream inputStream;
        private Queue queue;
        /// <summary>
        /// Byte count of the most recent read, overwritten by each read. SubjectImpl.notify calls
        /// observers synchronously, so a value read during update belongs to the chunk just queued.
        /// </summary>
        private int dataSize;
        private int state;
        private ISubject subject;

        private ILog logger = null;

        /// <summary>
        /// Each get removes and returns the oldest chunk; an empty queue makes Dequeue throw
        /// InvalidOperationException. Every chunk is BUFSIZE (876) long, and only its first
        /// DataSize bytes hold data.
        /// </summary>
        public sbyte[] Buffer
        {
            get
            {
                return (sbyte[])queue.Dequeue();
            }
        }

        public int DataSize
        {
            get
            {
                return dataSize;
            }
        }

        /// <summary>
        /// 0 while the read loop runs; 1 once execute has left it.
        /// </summary>
        public int State
        {
            get
            {
                return state;
            }
        }

        public ByteReceiver(Stream IN_inputStream)
        {
            if (IN_inputStream == null) 
            {
			    throw new System.ArgumentNullException("Argument can not be null IN_inputStream");
		    }
		    inputStream = IN_inputStream;
		    state = 0;
		    subject = new SubjectImpl();
		    queue = new Queue();
        }

        /// <summary>
        /// Like the one-argument constructor but with a logger. With the other constructor, logger
        /// stays null and every log call is skipped.
        /// </summary>
        public ByteReceiver(Stream IN_inputStream, ILog logger)
        {
            if (IN_inputStream == null)
            {
                throw new System.ArgumentNullException("Argument can not be null IN_inputStream");
            }
            inputStream = IN_inputStream;
            state = 0;
            subject = new SubjectImpl();
            queue = new Queue();

            this.logger = logger;
        }

        public void execute()
        {
            try
            {
                while (true)
                {
                     // A new array is needed for each read because the previous one stays queued
                     // until an observer takes it.
                     sbyte[]  tmpChunk = new sbyte[TunnelConstants.BUFSIZE];
                     try
                     {
                         dataSize = SupportClass.ReadInput(inputStream, tmpChunk, 0, tmpChunk.Length);
                         if (logger != null)
                         {
                             logger.Info("ByteReceiver Read Data of size=" + dataSize.ToString());
                         }
                         // A result of zero or less ends the loop normally.
                         if (dataSize <= 0)
                         {
                             if (logger != null)
                             {
                                 logger.Info("ByteReceiver shutting down..");
                             }
                             break;
                         }
                     }
                     catch (IOException e) 
                     {
                        bool rethrow = true;
                        SocketException se = e.InnerException as SocketException;
                        // An IOException that wraps a socket TimedOut error, such as one from a
                        // receive timeout, is skipped and the read retried. Any other IOException
                        // leaves the loop through the outer catch.
                        if (se != null && se.ErrorCode == (int)SocketError.TimedOut)//timeout
                        {
                            rethrow = false;
                        }
                        if (rethrow) 
                        {
					        throw e;
				        }
                        continue;
			        }

			        queue.Enqueue(tmpChunk);
			        notify();
                }
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.Error("Failed to read from the socket", e);
                }
            }

            // Reached on a normal end and after any failure, so observers always get a final
            // notification with State set to 1.
            state = 1;
            notify();
        }

        public void breakCommand()
        {
            try
            {
                inputStream.Close();
            }
            catch (IOException)
            {
            }
        }

        public void notify()
        {
            subject.notify();
        }

        public void register(IObserver observer)
        {
            if (observer == null)
            {
                throw new System.ArgumentNullException("Argument can not be null observer");
            }
            subject.register(observer);
        }

        public void removeObservers()
        {
            subject.removeObservers();
        }

        public void removeObserver(IObserver observer) 
        {
		    if (observer == null) 
            {
			    throw new System.ArgumentNullException("Argument can not be null observer");
		    }
		    subject.removeObserver(observer);
	    }
    }
}
