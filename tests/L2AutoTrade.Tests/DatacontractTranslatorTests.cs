using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using L2AutoTradeCommn;
using Xunit;

namespace L2AutoTrade.Tests
{
    public class DatacontractTranslatorTests
    {
        private static void RoundTrip<T>(T value) where T : IPortableRepresentable
        {
            var back = DatacontractTranslator.FromPortableMessage(DatacontractTranslator.GetPortableMessage(value));
            Assert.IsType<T>(back);
            foreach (var prop in typeof(T).GetProperties())
            {
                Assert.Equal(prop.GetValue(value, null), prop.GetValue(back, null));
            }
        }

        [Fact]
        public void PortableMsgComesBackWithEveryProperty()
        {
            RoundTrip(new OrderStatusUpdateMsg("$A$1:Sheet1:Book1", "R1", "2", "Filled") { ClientID = "client" });
        }

        [Fact]
        public void OrderValueComesBackWithEveryProperty()
        {
            var order = new OrderValue(new OrderValue("ACC", "SYM", "Buy", 10, 100, "2024-12-31 17:00:00", "LMT", 9, "DAY", "$B$2:Sheet1:Book1"), "R7");
            order.ClientID = "client";
            RoundTrip(order);
        }

        private static byte[] Payload(String type, Object text)
        {
            var dict = new Dictionary<String, Object>();
            dict["__type"] = type;
            dict["Text"] = text;
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, dict);
                return stream.ToArray();
            }
        }

        [Fact]
        public void ForeignTypeInPayloadIsRefused()
        {
            Assert.Throws<SerializationException>(() => DatacontractTranslator.FromPortableMessage(Payload(typeof(GeneralMsg).FullName, new Uri("http://localhost/"))));
            Assert.Throws<SerializationException>(() => DatacontractTranslator.FromPortableMessage(Payload(typeof(GeneralMsg).FullName, new Version(1, 2))));
            Assert.Throws<SerializationException>(() => DatacontractTranslator.FromPortableMessage(Payload(typeof(SocketHost).FullName, "text")));
        }
    }
}
