/*
 * Exception type for a failed initialization of the True API.
 */
using System;

namespace TrueSuite.Data
{
    public class TrueAPIInitFailedException : ApplicationException
    {
        public TrueAPIInitFailedException()
            : base()
        { }
    }
}
