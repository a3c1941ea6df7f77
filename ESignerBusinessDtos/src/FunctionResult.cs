/*
 * Result envelopes for operations: a success flag, message and exception texts, optional
 * per-property validation messages, and a generic subclass that adds a typed data payload.
 */
using System.Collections.Generic;

namespace ESigner.Business.Dtos
{
    public class FunctionResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string ExceptionMessage { get; set; }

        public List<ValidationMessage> ValidationMessages { get; set; }
    }

    public class FunctionResultWithData<T> : FunctionResult
    {
        public T Data { get; set; }
    }

    public class ValidationMessage
    {
        public string PropertyName { get; set; }
        public string Message { get; set; }
    }

}
