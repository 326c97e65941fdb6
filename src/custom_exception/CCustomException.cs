using System;

namespace custom_exception
{
    /// <summary>
    /// The product's exception: its message carries the error number, the class and namespace that
    /// raised it, and the trace it was given.
    /// </summary>
    public class CCustomException : Exception
    {
        public CCustomException(uint errorNumber, string className, string nameSpace, string trace)
            : base("Error " + errorNumber + " in " + nameSpace + "." + className + ": " + trace)
        {
        }
    }
}
