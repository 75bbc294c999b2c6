/*
 * Holds the fields for saving a registered subject; unlike RegSubject, RegNumber is not nullable
 * and there are no Base response fields.
 */
using System;
using System.Xml.Serialization;

namespace Velsavia.DTO
{
    public class RegSubjectSave
    {
        public String CodeMicro { get; set; }

        public Int32 RegNumber { get; set; }

        public string State { get; set; }

        public string Name { get; set; }

        public string Desc { get; set; }

        public string SerialNumber { get; set; }

        public string CodeType { get; set; }

        public string Group { get; set; }

        /// <summary>
        /// XML serialization skips Photos and their image bytes.
        /// </summary>
        [XmlIgnore]
        public Photo[] Photos { get; set; }
    }
}
