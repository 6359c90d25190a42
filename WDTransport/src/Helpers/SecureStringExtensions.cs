namespace WDTransport.Helpers
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Converts secrets between <see cref="SecureString"/>, plain text and the text stored in a
    /// session's configuration (encrypted for the current user, base64).
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// The plain text of <paramref name="value"/>.
        /// </summary>
        public static string ConvertToUnsecureString(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }
            IntPtr text = IntPtr.Zero;
            try
            {
                text = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }

        /// <summary>
        /// The stored (encrypted) form of <paramref name="value"/>.
        /// </summary>
        public static string ConvertToEncryptedString(this SecureString value)
        {
            byte[] data = Encoding.UTF8.GetBytes(value.ConvertToUnsecureString() ?? string.Empty);
            return Convert.ToBase64String(ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// The secret of the stored (encrypted) form <paramref name="value"/>.
        /// </summary>
        public static SecureString ConvertToEncryptedSecureString(this string value)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
            SecureString secure = new SecureString();
            foreach (char c in Encoding.UTF8.GetString(data))
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }
    }
}
