using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using L2AutoTradeCommn;
using Xunit;

namespace L2AutoTrade.Tests
{
    public class FillerTests
    {
        private static byte[] Packet(string body)
        {
            var data = Encoding.ASCII.GetBytes(body);
            return BitConverter.GetBytes(data.Length).Concat(data).ToArray();
        }

        private static List<string> Add(Filler filler, IEnumerable<byte> piece)
        {
            return filler.Add(piece.ToArray()).Select(p => Encoding.ASCII.GetString(p)).ToList();
        }

        [Fact]
        public void PiecesGiveBackEachPacketWhole()
        {
            var filler = new Filler();
            var packet = Packet("hello");
            Assert.Empty(Add(filler, packet.Take(2)));
            Assert.Empty(Add(filler, packet.Skip(2).Take(4)));
            Assert.Equal(new[] { "hello" }, Add(filler, packet.Skip(6)));

            Assert.Equal(new[] { "first", "second" }, Add(filler, Packet("first").Concat(Packet("second"))));
        }

        [Fact]
        public void BadInputIsRefused()
        {
            Assert.Throws<InvalidDataException>(() => new Filler().Add(BitConverter.GetBytes(-1)).ToList());
            Assert.Throws<ArgumentNullException>(() => new Filler().Add(null).ToList());
        }
    }
}
