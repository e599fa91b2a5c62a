using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Xunit;

namespace Game.Tests
{
    public class XmlExtensionsTests
    {
        static XmlReader Read(Action<XmlWriter> write)
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, XmlExtensions.WriterSettings))
            {
                writer.WriteElement("Root", () => write(writer));
            }
            XmlReader reader = XmlReader.Create(new StringReader(text.ToString()), XmlExtensions.ReaderSettings);
            reader.ReadStartElement("Root");
            return reader;
        }

        [Fact]
        public void EachValueTypeIsWrittenAndReadBack()
        {
            XmlReader reader = Read(w =>
            {
                w.WriteElement("S", "hello");
                w.WriteElement("B", true);
                w.WriteElement("I", -42);
                w.WriteElement("F", 2.5f);
                w.WriteElement("D", new DateTime(2024, 2, 29));
                w.WriteElement("Empty", () => { });
            });

            Assert.Equal("hello", reader.ReadElement("S"));
            Assert.True(reader.ReadBoolean("B"));
            Assert.Equal(-42, reader.ReadInt32("I"));
            Assert.Equal(2.5f, reader.ReadSingle("F"));
            Assert.Equal(new DateTime(2024, 2, 29), reader.ReadDate("D"));
            Assert.Equal(0, reader.ReadInt32("Empty"));

            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(2.5f, Read(w => w.WriteElement("F", 2.5f)).ReadSingle("F"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EnumReadersReadEveryValueByName()
        {
            XmlReader reader = Read(w =>
            {
                w.WriteElement("T1", EvaluationTrigger.StartDay);
                w.WriteElement("T2", EvaluationTrigger.EndDay);
                w.WriteElement("T3", EvaluationTrigger.None);
                w.WriteElement("O1", ExpressionOp.Greater);
                w.WriteElement("O2", ExpressionOp.Less);
                w.WriteElement("O3", "Unknown");
            });

            Assert.Equal(EvaluationTrigger.StartDay, reader.ReadEvaluationTrigger("T1"));
            Assert.Equal(EvaluationTrigger.EndDay, reader.ReadEvaluationTrigger("T2"));
            Assert.Equal(EvaluationTrigger.None, reader.ReadEvaluationTrigger("T3"));
            Assert.Equal(ExpressionOp.Greater, reader.ReadExpressionOperator("O1"));
            Assert.Equal(ExpressionOp.Less, reader.ReadExpressionOperator("O2"));
            Assert.Equal(ExpressionOp.Equals, reader.ReadExpressionOperator("O3"));
        }
    }
}
