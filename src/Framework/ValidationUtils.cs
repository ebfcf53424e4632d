/*
 * Argument guards: the string check rejects both null and "" with an ArgumentException that names
 * the parameter, while the object check rejects only null with an ArgumentNullException.
 */
using System;

namespace Torritix.Client.Framework.Helper
{
    public static class ValidationUtils
    {
        public static void ThrowIfNullOrEmptyString(string value, string name)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException($"{name} must not be null or empty.", name);
            }
        }

        public static void ThrowIfArgumentNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
