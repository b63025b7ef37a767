/*
 * Base result shape shared by every response type: a success flag, an error type and an error
 * message, set only by derived factories.
 */
namespace ObreLix.UMS.ApiClient.Models
{
    public abstract class Response
    {
        public virtual bool IsSuccess { get; protected set; }
        public virtual ErrorType ErrorType { get; protected set; }
        public virtual string ErrorMessage { get; protected set; }

        protected Response() { }
    }
}
