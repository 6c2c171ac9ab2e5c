/*
 * Declares a serializable version 3 settings type that carries no fields and has only an empty
 * constructor.
 */
using System;

using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ProfileManagement
{
    [Serializable]
    public class UserIndependentSettingVersion3
    {
        public UserIndependentSettingVersion3()
        {
        }
    }
}
