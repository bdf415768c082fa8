using System;
using System.Collections.Generic;
using System.IO;
using Support;
using UnityEngine;

namespace C
{
    public enum Ce
    {
        NY
    }

    public static class CU
    {
        public static void a(string message, object context = null)
        {
            PlatformHelper.LogError(message, context);
        }

        public static void b(string message, object context)
        {
            PlatformHelper.LogWarning(message, context);
        }

        public static void A(bool condition, string message)
        {
            if (!condition)
                PlatformHelper.LogError("Assertion failed: " + message);
        }

        /// <summary>
        /// Every file below the folder.
        /// </summary>
        public static IEnumerable<string> d(string path)
        {
            return Directory.GetFiles(path, "*", SearchOption.AllDirectories);
        }

        /// <summary>
        /// The bytes of a hex string; none when it is not hex.
        /// </summary>
        public static byte[] e(string hex)
        {
            try
            {
                return Convert.FromHexString(hex.Length % 2 == 0 ? hex : "0" + hex);
            }
            catch (FormatException)
            {
                return new byte[0];
            }
        }

        public static string f(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// The value of the argument "name=value" passed to a web player, else null.
        /// </summary>
        public static string C(string name)
        {
            if (!Application.isWebPlayer)
                return null;
            foreach (string argument in PlatformHelper.Arguments)
            {
                if (argument.StartsWith(name + "="))
                    return argument.Substring(name.Length + 1);
            }
            return null;
        }
    }
}
