// Stand-in for UnityEngine.WWWForm: fields sent as application/x-www-form-urlencoded, encoded as Unity's
// WWWTranscoder does (%XX for reserved and non-ASCII bytes, %20 for spaces).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                var stream = new MemoryStream();
                for (int i = 0; i < m_Fields.Count; i++)
                {
                    if (i > 0)
                    {
                        stream.WriteByte((byte)'&');
                    }
                    Encode(stream, m_Fields[i].Key);
                    stream.WriteByte((byte)'=');
                    Encode(stream, m_Fields[i].Value);
                }
                return stream.ToArray();
            }
        }

        static void Encode(Stream stream, string text)
        {
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                if (b == ' ')
                {
                    stream.Write(new[] { (byte)'%', (byte)'2', (byte)'0' }, 0, 3);
                }
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0)
                {
                    byte[] hex = Encoding.ASCII.GetBytes("%" + b.ToString("X2"));
                    stream.Write(hex, 0, hex.Length);
                }
                else
                {
                    stream.WriteByte(b);
                }
            }
        }
    }
}
