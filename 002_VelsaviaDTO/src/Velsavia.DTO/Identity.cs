namespace Velsavia.DTO
{    
    public class Identity : Base
    {
        public string Email { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// флаг - была ли успешна идентификация
        /// </summary>
        public bool IsAuthorize { get; set; }
    }
}
