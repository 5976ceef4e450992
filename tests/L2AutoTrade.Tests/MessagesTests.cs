using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using L2AutoTradeCommn;
using Xunit;

namespace L2AutoTrade.Tests
{
    public class MessagesTests
    {
        private static OrderValue NewOrder(string activeCell)
        {
            return new OrderValue("ACC", "SYM", "Buy", 10, 100, "2024-12-31T17:00:00", "LMT", 9, "DAY", activeCell);
        }

        [Fact]
        public void ToFormulaGivesEachTypesText()
        {
            var cancelResponse = new CancelOrderResponseMsg("$A$1", "done");
            Assert.Equal("L2Cancel(R1)", new CancelOrderID("$A$1", "R1").ToFormula());
            Assert.Equal("CancelOrderResponseMsg(" + cancelResponse.ID + ", done)", cancelResponse.ToFormula());
            Assert.Equal("DynOrderStatusUpdateMsg", new DynOrderStatusUpdateMsg("R1", "2", "x").ToFormula());
            Assert.Equal("hello", new GeneralMsg("$A$1", "hello").ToFormula());
            Assert.Equal("OrderAvgPrice(A1,10.5)", new OrderAvgPriceMsg("$A$1", "A1", "10.5").ToFormula());
            Assert.Equal("OrderErrorMsg(CellText=t,ErrorMsg=e)", new OrderErrorMsg("$A$1", "t", "e").ToFormula());
            Assert.Equal("OrderPlacementResult(R1,ok)", new OrderPlacementResultMsg("$A$1", "R1", "ok").ToFormula());
            Assert.Equal("OrderSizeFilled(R1,5)", new OrderSizeFilledMsg("$A$1", "R1", "5").ToFormula());
            Assert.Equal("OrderSizeLeft(R1,3)", new OrderSizeLeftMsg("$A$1", "R1", "3").ToFormula());
            Assert.Equal("OrderStatus(R1)", new OrderStatusMsg("$A$1", "R1").ToFormula());
            Assert.Equal("OrderStatusUpdate(R1,2,Filled)", new OrderStatusUpdateMsg("$A$1", "R1", "2", "Filled").ToFormula());
            Assert.Equal("RequestClientTypeMsg", new RequestClientTypeMsg().ToFormula());
            Assert.Equal("RequestOrderAvgPrice(R1)", new RequestOrderAvgPriceMsg("$A$1", "R1").ToFormula());
            Assert.Equal("RequestOrderFilledSize(R1)", new RequestOrderFilledSizeMsg("$A$1", "R1").ToFormula());
            Assert.Equal("RequestOrderSizeLeft(R1)", new RequestOrderSizeLeftMsg("$A$1", "R1").ToFormula());
            Assert.Equal("RespondClientTypeMsg", new RespondClientTypeMsg((int)ClientType.RemotableLogger).ToFormula());
            Assert.Equal("L2Send(ACC,SYM,Buy,10,100,LMT,DAY,31/12/2024 17:00:00,9)", NewOrder(null).ToFormula());
        }

        [Fact]
        public void OrderValueEqualityAndHashIgnoreIdentity()
        {
            var order = NewOrder("$A$1:Sheet1:Book1");
            var copy = new OrderValue(NewOrder("$C$3:Sheet2:Book2"), "R9");
            copy.ClientID = "client";
            Assert.NotEqual(order.ID, copy.ID);
            Assert.True(order == copy);
            Assert.Equal(order.GetHashCode(), copy.GetHashCode());

            copy.Price = 11;
            Assert.True(order != copy);
            Assert.False(order.Equals((object)"ACC"));
        }

        [Fact]
        public void ConstructorNormalisesExpiryDate()
        {
            Assert.Equal("31/12/2024 17:00:00", NewOrder(null).ExpireTime);
            Assert.Null(new OrderValue("ACC", "SYM", "Buy", 10, 100, null, "LMT", 0, "DAY").ExpireTime);
            Assert.Throws<FormatException>(() => new OrderValue("ACC", "SYM", "Buy", 10, 100, "not a date", "LMT", 0, "DAY"));

            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal("01/02/2024 17:00:00", new OrderValue("ACC", "SYM", "Buy", 10, 100, "01/02/2024 17:00:00", "LMT", 0, "DAY").ExpireTime);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OrderValueWritesAndReadsXml()
        {
            var order = NewOrder(null);
            var serializer = new XmlSerializer(typeof(OrderValue));
            var writer = new StringWriter();
            serializer.Serialize(writer, order);

            var back = (OrderValue)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(order, back);
            Assert.Equal(order.ID, back.ID);
            Assert.Equal(order.ExpireTime, back.ExpireTime);
        }
    }
}
