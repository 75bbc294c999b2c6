/*
 * Carries a registered subject's data plus the error flag, code and message inherited from Base.
 */
using System;

namespace Velsavia.DTO
{
    public class RegSubject : Base
    {
        public Int32 ID { get; set; }

        public string CodeMicro { get; set; }

        public Int32? RegNumber { get; set; }

        public DateTime DateReg { get; set; }

        public string State { get; set; }
    }
}
