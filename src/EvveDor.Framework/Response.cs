/*
 * Result envelope with success and exception flags, message, code and string value; Response<T>
 * adds typed Data. IsSuccess starts false, so a response counts as failed unless set.
 */
namespace EvveDor.Framework
{
    public class Response
    {
        public Response()
        {
        }

        public Response(int code)
        {
            Code = code;
        }

        public bool IsSuccess { get; set; }
        public bool IsException { get; set; }
        public string Message { get; set; }
        public string InnerException { get; set; }
        public int Code { get; set; }
        public string Value { get; set; }
        public bool Flag { get; set; }
        public string ExRef { get; set; }
    }

    public class Response<T> : Response
    {
        public T Data { get; set; }
    }
}
