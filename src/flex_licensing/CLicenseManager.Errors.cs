/*
 * Turns licence error values into native error numbers and wraps them in custom exceptions tagged
 * with this class's name and namespace.
 */
using System;

namespace flex_licensing
{
    public partial class CLicenseManager
    {
        private static string nameSpace = typeof(CLicenseManager).Namespace;
        private static string InClassName = nameof(CLicenseManager);
        private static string functionQualifier;

        public int GetErrorCode(int errNo)
        {
            // Zero, and any value not found in ErrorCode, is returned unchanged.
            int nErrNo = errNo;
            if (errNo != 0)
            {
                Array values = Enum.GetValues(typeof(ErrorCode));
                Array.Reverse(values);

                for (int n = 0; n < values.Length; n++)
                {
                    if (errNo == (int)values.GetValue(n))
                    {
                        // The index counts from the end of GetValues' order, so the value listed
                        // last gives 3281 and the one before it gives 3282.
                        nErrNo = n + 3281;
                        break;
                    }
                }
            }

            return (nErrNo);
        }
        public custom_exception.CCustomException CreateException(int errorID, string functionName, string trace)
        {
            int nNativeErrorNumber = GetErrorCode(errorID);

            // An unmatched negative errorID wraps to a large uint here.
            return new custom_exception.CCustomException((uint)nNativeErrorNumber, InClassName, nameSpace, trace);
        }
    }            
}
