using System;
using System.IO;
using System.Threading;

/// <summary>Helpers that stand in for the Java library calls the tunnel code was written against.</summary>
public class SupportClass
{
    public static byte[] ToByteArray(sbyte[] sbyteArray)
    {
        byte[] byteArray = null;
        if (sbyteArray != null)
        {
            byteArray = new byte[sbyteArray.Length];
            Buffer.BlockCopy(sbyteArray, 0, byteArray, 0, sbyteArray.Length);
        }
        return byteArray;
    }

    public static sbyte[] ToSByteArray(byte[] byteArray)
    {
        sbyte[] sbyteArray = null;
        if (byteArray != null)
        {
            sbyteArray = new sbyte[byteArray.Length];
            Buffer.BlockCopy(byteArray, 0, sbyteArray, 0, byteArray.Length);
        }
        return sbyteArray;
    }

    /// <summary>Reads up to count bytes into target at start, as Java's InputStream.read does: -1 at the end of the stream.</summary>
    public static int ReadInput(Stream sourceStream, sbyte[] target, int start, int count)
    {
        if (count == 0)
        {
            return 0;
        }
        byte[] receiver = new byte[count];
        int bytesRead = sourceStream.Read(receiver, 0, count);
        if (bytesRead <= 0)
        {
            return -1;
        }
        Buffer.BlockCopy(receiver, 0, target, start, bytesRead);
        return bytesRead;
    }

    public static void WriteStackTrace(Exception throwable, TextWriter stream)
    {
        stream.WriteLine(throwable.ToString());
        stream.Flush();
    }

    /// <summary>A thread that runs its own Run method, as a Java Thread subclass does.</summary>
    public abstract class ThreadClass : IThreadRunnable
    {
        private Thread threadField;

        public ThreadClass()
        {
            threadField = new Thread(new ThreadStart(Run));
            threadField.IsBackground = true;
        }

        public abstract void Run();

        public virtual void Start()
        {
            threadField.Start();
        }
    }
}
