/*
 * XML binding for an Arguments root element that holds repeated Argument string elements.
 */
using System;
using System.Web;
using System.Xml.Serialization;

namespace CPHWindowsRC
{
    [Serializable()]
    [XmlRoot("Arguments")]
    public class Arguments
    {
        [XmlElement(ElementName = "Argument")]
        public string[] arguments { get; set; }
    }
}
