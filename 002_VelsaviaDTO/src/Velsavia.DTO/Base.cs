namespace Velsavia.DTO
{
    public  class Base
    {
        /// <summary>
        /// Признак наличия ошибки
        /// </summary>
        public bool ResponseError { get; set; }
        /// <summary>
        /// Код ошибки
        /// </summary>
        public int ResponseCode { get; set; }
        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string ResponseMessage { get; set; }

        public static void CreateAuthorizeFail(Base data)
        {
            data.ResponseError = true;
            data.ResponseMessage = "Authorize fail";
        }
    }
}
