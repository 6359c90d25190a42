using System;
using System.IO;
using System.Text;

namespace WDSyncDataContracts
{
    /// <summary>
    /// Strings over the app manager's message pipe: each is a two-byte big-endian length followed
    /// by that many bytes of UTF-16 text.
    /// </summary>
    public class StreamString
    {
        #region private vars
        private readonly Stream _stream;
        private readonly UnicodeEncoding _encoding = new UnicodeEncoding();
        #endregion

        #region CC's
        public StreamString(Stream stream)
        {
            _stream = stream;
        }
        #endregion

        #region public methods
        public string ReadString()
        {
            int length = _stream.ReadByte() * 256;
            length += _stream.ReadByte();
            byte[] buffer = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = _stream.Read(buffer, read, length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            return _encoding.GetString(buffer, 0, read);
        }

        /// <summary>
        /// Writes a string, cut to 65535 bytes; gives the bytes it takes with its length.
        /// </summary>
        public int WriteString(string text)
        {
            byte[] buffer = _encoding.GetBytes(text);
            int length = Math.Min(buffer.Length, UInt16.MaxValue);
            _stream.WriteByte((byte)(length / 256));
            _stream.WriteByte((byte)(length & 255));
            _stream.Write(buffer, 0, length);
            _stream.Flush();
            return buffer.Length + 2;
        }
        #endregion
    }
}
