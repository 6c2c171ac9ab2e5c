using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace ProfileManagement
{
    /// <summary>
    /// Lets a profile file build only the classes of the profile assemblies it was written from,
    /// and the plain values, arrays and lists those classes hold. Any other type named in the file
    /// stops the read with a SerializationException before an object of it is made.
    /// </summary>
    public class CProfileSerializationBinder : SerializationBinder
    {
        private static readonly Type[] m_arrFrameworkTypes = { typeof(String), typeof(Decimal), typeof(DateTime), typeof(Guid), typeof(ArrayList) };
        private readonly Assembly[] m_arrProfileAssemblies;

        public CProfileSerializationBinder(params Assembly[] arrProfileAssemblies)
        {
            m_arrProfileAssemblies = arrProfileAssemblies;
        }

        public override Type BindToType(string strAssemblyName, string strTypeName)
        {
            Type objType = Type.GetType(strTypeName + ", " + strAssemblyName, ResolveAssembly, null, false);
            if (!IsAllowed(objType))
            {
                throw new SerializationException("A profile may not hold " + strTypeName);
            }
            return objType;
        }

        // Only the profile assemblies and the framework's core library are looked at; no other
        // assembly is loaded for a name the file gives.
        private Assembly ResolveAssembly(AssemblyName objName)
        {
            foreach (Assembly objAssembly in m_arrProfileAssemblies)
            {
                if (objAssembly.GetName().Name == objName.Name)
                {
                    return objAssembly;
                }
            }
            return (typeof(Object).Assembly.GetName().Name == objName.Name) ? typeof(Object).Assembly : null;
        }

        private bool IsAllowed(Type objType)
        {
            if (objType == null)
            {
                return false;
            }
            if (objType.IsArray)
            {
                return IsAllowed(objType.GetElementType());
            }
            if (objType.IsGenericType)
            {
                return (objType.GetGenericTypeDefinition() == typeof(List<>)) && IsAllowed(objType.GetGenericArguments()[0]);
            }
            return objType.IsPrimitive || (Array.IndexOf(m_arrFrameworkTypes, objType) >= 0) || (Array.IndexOf(m_arrProfileAssemblies, objType.Assembly) >= 0);
        }
    }
}
