using System;
using System.IO;
using System.Reflection;

namespace MovieCreator
{
    /// <summary>
    /// The serial key check of the program: the key stored in the serial file
    /// (AppEnvironment.SerialKeyPath) is verified by the public static VerifKey(string) method of the
    /// key library PelbeTro.HardKey.dll beside the program. Without that library there is no serial
    /// (HasSerial is false) and no key verifies.
    /// </summary>
    public static class SerialWindow
    {
        static private MethodInfo s_verifKey = null;

        static SerialWindow()
        {
            try
            {
                Assembly asm = Assembly.LoadFrom(Path.Combine(AppEnvironment.AppPath, "PelbeTro.HardKey.dll"));
                foreach (Type t in asm.GetTypes())
                {
                    s_verifKey = t.GetMethod("VerifKey", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(string) }, null);
                    if (s_verifKey != null)
                        break;
                }
            }
            catch (Exception)
            {
                s_verifKey = null;
            }
        }

        /// <summary>
        /// True when the key library is present, so a serial can be checked.
        /// </summary>
        static public bool HasSerial
        {
            get { return s_verifKey != null; }
        }

        /// <summary>
        /// Verifies the first line of the serial file; false when there is no file or no library.
        /// </summary>
        static public bool VerifKey()
        {
            if (s_verifKey == null || !File.Exists(AppEnvironment.SerialKeyPath))
                return false;

            string key;
            using (StreamReader sr = File.OpenText(AppEnvironment.SerialKeyPath))
            {
                key = sr.ReadLine();
            }
            return (bool)s_verifKey.Invoke(null, new object[] { key });
        }
    }
}
