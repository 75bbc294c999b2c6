using System.Xml.Serialization;

namespace Velsavia.DTO
{
    public class Organisation : Base
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string City { get; set; }
        /// <summary>
        /// Флаг - разрешены ли операции восстановления
        /// </summary>
        public bool AllowRestore { get; set; }
    }
}
