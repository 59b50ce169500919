namespace com.branovik.agent.module.tunnel_common.interfaces
{
    public sealed class ICharactersEncoding_Fields
    {
        public const string CS_ISO_8859_1 = "ISO-8859-1";
    }
}
