using TrueAPIAdapter;
using NativeAPI;
using System.Security;

namespace TrueAPIPrivateAdapter
{
    /// <summary>
    /// Adds no members; construction is left entirely to TA_TrueAPI.
    /// </summary>
    public class TAP_TrueAPI : TA_TrueAPI
    {
        public TAP_TrueAPI() : base()
        {}
    }
}
