using System;

namespace PelbeTro.Utilities.Helpers
{
    public static class InterfaceHelper
    {
        /// <summary>
        /// Determines whether the type is a class that implements the interface.
        /// </summary>
        public static bool HasInterface(Type type, Type interfaceType)
        {
            if (type == null || interfaceType == null || !type.IsClass || type.IsAbstract)
                return false;
            foreach (Type t in type.GetInterfaces())
            {
                if (t == interfaceType || t.FullName == interfaceType.FullName)
                    return true;
            }
            return false;
        }
    }
}
