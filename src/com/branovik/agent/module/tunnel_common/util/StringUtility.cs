using System;
using System.Text;

using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.util
{
    public sealed class StringUtility
    {
        public static String byteArrayToString(sbyte[] b)
        {
            return byteArrayToString(b, ICharactersEncoding_Fields.CS_ISO_8859_1);
        }
        public static String byteArrayToString(sbyte[] b, String enc)
        {
            try
            {
                return System.Text.Encoding.GetEncoding(enc).GetString(SupportClass.ToByteArray(b));
            }
            catch (System.IO.IOException e)
            {
                SupportClass.WriteStackTrace(e, Console.Error);
                return null;
            }
        }
    }
}
