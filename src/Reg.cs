using System;
using System.Security.Cryptography;
using System.Text;
using Stokes.Properties;

namespace Stokes
{
    /// <summary>
    /// The licence. A key counts only when the licence server confirms it for this computer; no
    /// answer is a refusal. The entered key is kept in the user setting Serial.
    /// </summary>
    public static class Reg
    {
        /// <summary>True only when the licence server confirms the stored key.</summary>
        public static bool IsRegistered()
        {
            return Settings.Default.Serial != "" && check(Settings.Default.Serial);
        }

        /// <summary>
        /// This computer's id sent to the servers: a hash of the computer's name, and with full
        /// also of the user, the system and the processor count.
        /// </summary>
        public static string GetCurrentComp(bool full)
        {
            string comp = Environment.MachineName;
            if (full) { comp += "|" + Environment.UserName + "|" + Environment.OSVersion + "|" + Environment.ProcessorCount; }
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(comp))).Replace("-", "").ToLower();
            }
        }

        /// <summary>Keeps the key only when the licence server confirms it; returns whether it did.</summary>
        public static bool Register(string serial)
        {
            if (!check(serial)) { return false; }
            Settings.Default.Serial = serial;
            Settings.Default.Save();
            return true;
        }

        /// <summary>Removes the stored key.</summary>
        public static void Unregister()
        {
            Settings.Default.Serial = "";
            Settings.Default.Save();
        }

        static bool check(string serial)
        {
            string res = Http.Post("http://pipe-tools.example/api/checkReg/", "action=check_reg&serial=" + Uri.EscapeDataString(serial) + "&comp=" + GetCurrentComp(true));
            return res != null && res.Trim() == "ok";
        }
    }
}
