/*
 * Defines a serializable exception type that adds no members and only passes a message, an inner
 * exception or serialized data to the base constructors.
 */
using System;
using System.Runtime.Serialization;

namespace EvvaVel
{
    [Serializable]
    public class MyException : Exception
    {
        public MyException() { }
        public MyException(string message) : base(message) { }
        public MyException(string message, Exception inner) : base(message, inner) { }
        protected MyException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
