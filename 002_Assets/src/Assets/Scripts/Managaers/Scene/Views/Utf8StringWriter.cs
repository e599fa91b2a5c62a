/*
 * A StringWriter that reports UTF-8 as its encoding, which writers such as XmlWriter use in the
 * declaration; a plain StringWriter reports UTF-16.
 */
using System.Text;
using System.IO;

public class Utf8StringWriter : StringWriter
{
    public override Encoding Encoding { get { return Encoding.UTF8; } }
}
