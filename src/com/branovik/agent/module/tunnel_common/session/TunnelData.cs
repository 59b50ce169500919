using System;
using System.Text;

using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.session
{
    /// <summary>One frame of the tunnel: method, sequence and data length as big-endian ints,
    /// the complete session UUID zero-padded to the rest of HEADER_SIZE, then the data.</summary>
    public class TunnelData
    {
        public const int OPEN = 0;
        public const int APPLICATION = 1;
        public const int CLOSE_SESSION = 2;
        public const int NOOP = 3;
        public const int REGISTER = 4;
        public const int CREATE_SESSION = 5;
        public const int CLOSE_ALL_SESSIONS = 11;

        private const int UUID_OFFSET = 12;

        private int method;
        private int sequence;
        private string completeSessionUUID;
        private sbyte[] buffer = new sbyte[0];

        public int Method
        {
            get
            {
                return method;
            }
            set
            {
                method = value;
            }
        }

        public int Sequence
        {
            get
            {
                return sequence;
            }
            set
            {
                sequence = value;
            }
        }

        /// <summary>client:target, with :session after it for the frames of one session.</summary>
        public string CompleteSessionUUID
        {
            get
            {
                return completeSessionUUID;
            }
            set
            {
                completeSessionUUID = value;
            }
        }

        /// <summary>The session's own part of the complete session UUID.</summary>
        public string SessionUUID
        {
            get
            {
                return completeSessionUUID != null && completeSessionUUID.Length > 74 ? completeSessionUUID.Substring(74) : completeSessionUUID;
            }
        }

        public sbyte[] Buffer
        {
            get
            {
                return buffer;
            }
            set
            {
                buffer = value;
            }
        }

        public static string GenerateCompleteSessionUUID(string clientUUID, string targetUUID)
        {
            return clientUUID + ":" + targetUUID;
        }

        public string GetMethodNameToString()
        {
            switch (method)
            {
                case OPEN: return "OPEN";
                case APPLICATION: return "APPLICATION";
                case CLOSE_SESSION: return "CLOSE_SESSION";
                case NOOP: return "NOOP";
                case REGISTER: return "REGISTER";
                case CREATE_SESSION: return "CREATE_SESSION";
                case CLOSE_ALL_SESSIONS: return "CLOSE_ALL_SESSIONS";
                default: return "UNKNOWN(" + method + ")";
            }
        }

        public byte[] getBytes()
        {
            byte[] frame = new byte[TunnelConstants.HEADER_SIZE + buffer.Length];
            writeInt(frame, 0, method);
            writeInt(frame, 4, sequence);
            writeInt(frame, 8, buffer.Length);
            byte[] uuid = Encoding.GetEncoding(ICharactersEncoding_Fields.CS_ISO_8859_1).GetBytes(completeSessionUUID ?? "");
            System.Buffer.BlockCopy(uuid, 0, frame, UUID_OFFSET, Math.Min(uuid.Length, TunnelConstants.HEADER_SIZE - UUID_OFFSET));
            System.Buffer.BlockCopy(buffer, 0, frame, TunnelConstants.HEADER_SIZE, buffer.Length);
            return frame;
        }

        /// <summary>Reads the frame that starts at offset; its length is HEADER_SIZE + Buffer.Length.</summary>
        public static TunnelData readTunnelData(byte[] frames, int offset)
        {
            TunnelData tunnelData = new TunnelData();
            tunnelData.method = readInt(frames, offset);
            tunnelData.sequence = readInt(frames, offset + 4);
            tunnelData.buffer = new sbyte[readInt(frames, offset + 8)];
            int uuidLength = Array.IndexOf(frames, (byte)0, offset + UUID_OFFSET, TunnelConstants.HEADER_SIZE - UUID_OFFSET);
            uuidLength = (uuidLength < 0 ? offset + TunnelConstants.HEADER_SIZE : uuidLength) - offset - UUID_OFFSET;
            tunnelData.completeSessionUUID = Encoding.GetEncoding(ICharactersEncoding_Fields.CS_ISO_8859_1).GetString(frames, offset + UUID_OFFSET, uuidLength);
            System.Buffer.BlockCopy(frames, offset + TunnelConstants.HEADER_SIZE, tunnelData.buffer, 0, tunnelData.buffer.Length);
            return tunnelData;
        }

        private static void writeInt(byte[] b, int offset, int value)
        {
            b[offset] = (byte)(value >> 24);
            b[offset + 1] = (byte)(value >> 16);
            b[offset + 2] = (byte)(value >> 8);
            b[offset + 3] = (byte)value;
        }

        private static int readInt(byte[] b, int offset)
        {
            return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
        }
    }
}
