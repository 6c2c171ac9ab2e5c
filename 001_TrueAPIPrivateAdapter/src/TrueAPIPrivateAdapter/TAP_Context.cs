using System;
using TrueAPIAdapter;

namespace TrueAPIPrivateAdapter
{
    /// <summary>
    /// Adds no members of its own. It exists so TA_Context values can be used where the TrueSync
    /// types expect TAP_Context.
    /// </summary>
    public class TAP_Context : TA_Context
    {
        public TAP_Context(TA_Context ta_Context)
            :base(ta_Context)
        {
        }
        public TAP_Context(ref UInt32 ta_Handle)
            :base(ref ta_Handle) 
        {
        }

        /// <summary>
        /// A method, as C# allows no conversion from the base class. This always builds a new
        /// wrapper, so the result is never the same reference as the argument.
        /// </summary>
        public static TAP_Context op_Implicit(TA_Context ta_Context)
        {
            return new TAP_Context(ta_Context);
        }
    }
}
