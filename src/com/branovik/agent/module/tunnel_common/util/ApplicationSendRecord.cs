using System;
using System.IO;
using com.branovik.agent.module.tunnel_common.session;
using com.branovik.agent.module.tunnel_common.interfaces;


namespace com.branovik.agent.module.tunnel_common.util
{
    public class ApplicationSendRecord
    {
        private Stream outputStream;
        private sbyte[] buffer;
        private IImplCommon iClient;
        private Session session;

        public virtual Stream OutputStream
        {
            get
            {
                return outputStream;
            }

        }
        public virtual sbyte[] Buffer
        {
            get
            {
                return buffer;
            }

        }
        public virtual Session Session
        {
            get
            {
                return this.session;
            }

        }

        public ApplicationSendRecord(Stream IN_outputStream, sbyte[] IN_buffer, IImplCommon IN_iClient, Session IN_session)
        {
            if (IN_outputStream == null)
            {
                throw new System.ArgumentNullException("Argument can not be null IN_outputStream");
            }
            if (IN_buffer == null)
            {
                throw new System.ArgumentNullException("Argument can not be null IN_buffer");
            }

            outputStream = IN_outputStream;
            buffer = IN_buffer;
            iClient = IN_iClient;
            this.session = IN_session;
        }


        public virtual IImplCommon getiClient()
        {
            return iClient;
        }
    }
}
