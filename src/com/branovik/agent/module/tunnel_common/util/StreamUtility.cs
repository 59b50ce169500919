/*
 * Static helpers that copy streams, read them as bytes or ISO-8859-1 text, and close them.
 * connectStream copies one stream into another until a read returns zero or less, then closes the
 * input. streamToBytes and streamToString build on connectStream, so both consume and close the
 * stream they read. The close helpers write IOExceptions to standard error instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.util
{
    public sealed class StreamUtility
    {
        public static StreamReader getReader(Stream inputStream)
        {
            return new StreamReader(inputStream, System.Text.Encoding.GetEncoding(ICharactersEncoding_Fields.CS_ISO_8859_1));
        }

        public static int connectStream(Stream inputStream, Stream outputStream)
        {
            try
            {
                int counter = 0;
                int i;
                // 132 + 876 = 1008 elements: the header size plus the payload buffer size.
                sbyte[] tmpBuffer = new sbyte[TunnelConstants.HEADER_SIZE + TunnelConstants.BUFSIZE];
                
                while ((i = SupportClass.ReadInput(inputStream, tmpBuffer, 0, tmpBuffer.Length)) > 0) 
                {
				    counter += i;
                    // Only the i bytes just read are written; the rest of the buffer may hold data
                    // from an earlier read.
                    outputStream.Write(SupportClass.ToByteArray(tmpBuffer), 0, i);
			    }
                
                return counter;
            }
            finally
            {
                // The input is closed even if a read or write throws; the output stream is left
                // open for the caller.
                inputStream.Close();
            }
        }

        public static sbyte[] streamToBytes(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new System.ArgumentNullException("Argument can not be null inputStream");
            }
            // Starts with 132 + 8192 = 8324 bytes of capacity; the MemoryStream grows as needed
            // for larger input.
            MemoryStream bout = new MemoryStream(TunnelConstants.HEADER_SIZE + TunnelConstants.BUFSIZE_HTTP);
            connectStream(inputStream, bout);
            return SupportClass.ToSByteArray(bout.ToArray());
        }
        public static String streamToString(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new System.ArgumentNullException("Argument can not be null inputStream");
            }
            String str = null;
            try
            {
                // ISO-8859-1 maps each byte to one char with the same value, so the string has one
                // char per byte read.
                str = System.Text.Encoding.GetEncoding(ICharactersEncoding_Fields.CS_ISO_8859_1).GetString(SupportClass.ToByteArray(streamToBytes(inputStream)));
            }
            catch (System.IO.IOException e)
            {
                // On an IOException the stack trace goes to standard error and null is returned.
                SupportClass.WriteStackTrace(e, Console.Error);
            }
            return str;
        }
        public static void closeInputStream(Stream inputStream)
        {
            // A null stream throws here, while closeOutputStream returns quietly for null.
            if (inputStream == null)
            {
                throw new System.ArgumentNullException("Argument can not be null inputStream");
            }
            try
            {
                if (inputStream != null)
                {
                    inputStream.Close();
                }
            }
            catch (System.IO.IOException e)
            {
                SupportClass.WriteStackTrace(e, Console.Error);
            }
        }
        public static void closeOutputStream(Stream outputStream)
        {
            if (outputStream == null)
            {
                return ;
            }
            try
            {
                // Flush and Close are in separate try blocks so that a failed flush still lets
                // Close run.
                outputStream.Flush();
            }
            catch (System.IO.IOException e)
            {
                SupportClass.WriteStackTrace(e, Console.Error);
            }
            try
            {
                outputStream.Close();
            }
            catch (System.IO.IOException e)
            {
                SupportClass.WriteStackTrace(e, Console.Error);
            }
        }
    }
}
