/*
 * Defines the serializable messages passed between trading client and server, and the order value
 * they carry. Every message derives from PortableMsg, which supplies a client ID, the active cell
 * and a Guid ID generated at construction. Subclasses add order reference and status text fields,
 * and each renders itself through ToFormula as a function-call style string built from those
 * fields. OrderValue is a mutable struct holding one order; its equality and hash cover the same
 * nine trading fields and ignore ID, OrderRef, ClientID and ActiveCell. It writes and reads those
 * fields as XML attributes and normalizes its expiry text into one fixed day-first layout when
 * constructed.
 */
using System;
using System.Globalization;
using System.Text;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace L2AutoTradeCommn
{
    /// <summary>
    /// Base for every message here. Under runtime formatter serialization, private fields are
    /// copied as they are and field initializers do not run, so a deserialized message keeps the ID
    /// it was sent with.
    /// </summary>
    [Serializable]
    public abstract class PortableMsg : IPortableRepresentable
    {
        private const BindingFlags SERIALIZABLE_PROPERTY_FLAGS = BindingFlags.Public | BindingFlags.Instance;
        private string m_clientID;
        /// <summary>
        /// Each new instance, through either constructor, gets a fresh Guid. The public setter lets
        /// callers and property-based serializers replace it.
        /// </summary>
        private Guid m_ID = Guid.NewGuid();
        private string m_activeCell;

        public PortableMsg()
        { }

        public PortableMsg(string activeCell)
        {
            this.m_activeCell = activeCell;
        }

        /// <summary>
        /// No constructor here sets it, so it stays null until assigned.
        /// </summary>
        public string ClientID
        {
            get { return m_clientID; }
            set { m_clientID = value; }
        }

        public string ActiveCell
        {
            get { return m_activeCell; }
            set { m_activeCell = value; }
        }

        public Guid ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        /// <summary>
        /// Returns a text form of the message. The subclasses below either wrap their fields in a
        /// named call such as OrderStatus(ref) or return a fixed name.
        /// </summary>
        public abstract string ToFormula();
    }

    [Serializable]
    public class CancelOrderID : PortableMsg
    {
        private string _orderRef;
        public CancelOrderID()
        { }
        public CancelOrderID(string orderRef)
        {
            this.OrderRef = orderRef;
        }
        public CancelOrderID(string cell, string orderRef)
        {
            this.ActiveCell = cell;
            OrderRef = orderRef;
        }

        public string OrderRef
        {
            get { return _orderRef; }
            set { _orderRef = value; }
        }

        /// <summary>
        /// For OrderRef "R1" this yields "L2Cancel(R1)". A null OrderRef gives "L2Cancel()", since
        /// AppendFormat writes null as empty.
        /// </summary>
        public override string ToFormula()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("L2Cancel(");
            sb.AppendFormat("{0}", OrderRef);
            sb.Append(")");
            return sb.ToString();
        }
    }

    [Serializable]
    public class DynOrderStatusUpdateMsg : PortableMsg
    {
        private string _orderRef;
        private string _statusCode;
        private string _statusMsg;

        public DynOrderStatusUpdateMsg()
        { }

        public DynOrderStatusUpdateMsg(string orderRef, string statusCode, string statusMsg)
        {
            OrderRef = orderRef;
            StatusCode = statusCode;
            StatusMsg = statusMsg;
        }

        public string OrderRef
        {
            get { return _orderRef; }
            set { _orderRef = value; }
        }

        public string StatusCode
        {
            get { return _statusCode; }
            set { _statusCode = value; }
        }

        public string StatusMsg
        {
            get { return _statusMsg; }
            set { _statusMsg = value; }
        }

        /// <summary>
        /// Returns a constant name rather than the status fields, unlike
        /// OrderStatusUpdateMsg.ToFormula.
        /// </summary>
        public override string ToFormula()
        {
            return "DynOrderStatusUpdateMsg";
        }
    }

    [Serializable]
    public class GeneralMsg : PortableMsg
    {
        private string _text;

        public GeneralMsg() { }
        public GeneralMsg(string cell, string text)
        {
            ActiveCell = cell;
            Text = text;
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary>
        /// Returns Text unchanged, or an empty string when Text is null.
        /// </summary>
        public override string ToFormula()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}", Text);
            return sb.ToString();
        }
    }

    /// <summary>
    /// This message flows from server to client when a remote order
    /// reports order avg price back to the client.
    /// </summary>
    [Serializable]
    public class OrderAvgPriceMsg : PortableMsg
    {
        /// <summary>
        /// The average price is kept as text, so it goes into the formula exactly as supplied.
        /// </summary>
        private string m_avgPrice;        
        private string m_orderRef;   

        public OrderAvgPriceMsg(string cell, string orderRef, string avgPrice)
        {
            this.ActiveCell = cell;
            this.OrderRef = orderRef;
            this.AvgPrice = avgPrice;
        }
       
        public OrderAvgPriceMsg()
        {        
        }

        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        public string AvgPrice
        {
            get { return m_avgPrice; }
            set { m_avgPrice = value; }
        }

        public override string ToFormula()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("OrderAvgPrice(");
            // With OrderRef "R1" and AvgPrice "10.25" the result is "OrderAvgPrice(R1,10.25)".
            sb.AppendFormat("{0},{1}", OrderRef, AvgPrice);
            sb.Append(")");
            return sb.ToString();
        }
    }

    [Serializable]
    public class OrderErrorMsg : PortableMsg
    {
        private string _errorMsg;
        private string _cellText;

        public OrderErrorMsg()
        { }
        /// <summary>
        /// Passes the cell through the base constructor; the other messages set ActiveCell
        /// afterwards, with the same result.
        /// </summary>
        public OrderErrorMsg(string activeCell, string cellText, string errorMsg) : base(activeCell)
        {
            _cellText = cellText;
            _errorMsg = errorMsg;
        }

        public string CellText
        {
            get { return _cellText; }
            set { _cellText = value; }
        }

        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { _errorMsg = value; }
        }

        public override string ToFormula()
        {
            // Unlike the other messages, the arguments are labelled, e.g.
            // "OrderErrorMsg(CellText=x,ErrorMsg=y)".
            return String.Format("OrderErrorMsg(CellText={0},ErrorMsg={1})", CellText, ErrorMsg);
        }
    }

    /// <summary>
    /// This message is sent by the client to signify the result of some
    /// order operation.
    /// </summary>
    [Serializable]
    public class OrderPlacementResultMsg : PortableMsg
    {
        private string m_reportMessage;        
        private string m_orderRef;   
        
        public OrderPlacementResultMsg()
        {
        }

        public OrderPlacementResultMsg(string cell, string orderRef, string reportMessage)
        {
            this.ActiveCell = cell;
            this.OrderRef = orderRef;
            this.ReportMessage = reportMessage;
        }
                
        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        public string ReportMessage
        {
            get { return m_reportMessage; }
            set { m_reportMessage = value; }
        }

        public override string ToFormula()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("OrderPlacementResult(");
            // Reference first, then report text, e.g. "OrderPlacementResult(R1,done)".
            sb.AppendFormat("{0},{1}", OrderRef, ReportMessage);
            sb.Append(")");
            return sb.ToString();
        }
    }

    [Serializable]
    public class OrderSizeFilledMsg : PortableMsg
    {
        private string m_sizeFilled;        
        private string m_orderRef;

        public OrderSizeFilledMsg()
        {
        }

        public OrderSizeFilledMsg(string cell, string orderRef, string sizeFilled)
        {
            this.ActiveCell = cell;
            SizeFilled = sizeFilled;
            this.OrderRef = orderRef;
        }
            
        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }       

        public string SizeFilled
        {
            get { return m_sizeFilled; }
            set { m_sizeFilled = value; }
        }

        public override string ToFormula()
        {
            StringBuilder sb = new StringBuilder();
            // OrderRef "R1" and SizeFilled "100" give "OrderSizeFilled(R1,100)".
            sb.AppendFormat("OrderSizeFilled({0},{1})", OrderRef, SizeFilled);
            return sb.ToString();
        }
    }

    [Serializable]
    public class OrderSizeLeftMsg : PortableMsg
    {
        private string m_sizeLeft;
        private string m_orderRef;

        public OrderSizeLeftMsg()
        {
        }

        /// <summary>
        /// Writes the backing fields directly instead of through the properties. The properties
        /// hold no extra logic, so the effect is the same.
        /// </summary>
        public OrderSizeLeftMsg(string cell, string orderRef, string sizeLeft)
        {
            this.ActiveCell = cell;
            m_sizeLeft = sizeLeft;
            m_orderRef = orderRef;
        }
        
        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        public string SizeLeft
        {
            get { return m_sizeLeft; }
            set { m_sizeLeft = value; }
        }

        public override string ToFormula()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("OrderSizeLeft({0},{1})", OrderRef, SizeLeft);
            return sb.ToString();
        }
    }

    [Serializable]
    public class OrderStatusMsg : PortableMsg
    {
       
        private string m_orderRef;        

        public OrderStatusMsg()
        {            
        }

        public OrderStatusMsg(string cell, string orderRef)
        {
            this.ActiveCell = cell;            
            OrderRef = orderRef;
        }

        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        /// <summary>
        /// Lists the fields by name, separate from the ToFormula form.
        /// </summary>
        public override string ToString()
        {
            return string.Format("OrderStatusMsg: ActiveCell = {0}, OrderRef = {1}", ActiveCell, OrderRef);
        }
        /// <summary>
        /// This method returns an XLL representation of the object -
        /// the XLL that is the source of this message
        /// </summary>
        /// <returns></returns>
        public override string ToFormula()
        {
            // A null OrderRef leaves the parentheses empty: "OrderStatus()".
            return String.Format("OrderStatus({0})", OrderRef);
        }
    }

    [Serializable]
    public class OrderStatusUpdateMsg : PortableMsg
    {
        private string m_statusCode;
        private string m_statusMsg;              
        private string m_orderRef;        

        public OrderStatusUpdateMsg()
        {
        }

        public OrderStatusUpdateMsg(string cell, string orderRef, string statusCode, string statusMsg)
        {
            this.ActiveCell = cell;
            OrderRef = orderRef;
            StatusCode = statusCode;
            StatusMsg = statusMsg;
        }
                
        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        public override string ToString()
        {
            return string.Format("OrderStatusUpdateMsg: ActiveCell = {0}, OrderRef = {1}, StatusCode = {2}, StatusMsg = {3}", ActiveCell, OrderRef, StatusCode, StatusMsg);
        }

        public string StatusCode
        {
            get { return m_statusCode; }
            set { m_statusCode = value; }
        }

        public string StatusMsg
        {
            get { return m_statusMsg; }
            set { m_statusMsg = value; }
        }
        /// <summary>
        /// This method returns an XLL representation of the object -
        /// the XLL that is the source of this message
        /// </summary>
        /// <returns></returns>
        public override string ToFormula()
        {
            // Three arguments in the order reference, code, message. Null fields leave empty
            // slots, e.g. "OrderStatusUpdate(R1,,)".
            return String.Format("OrderStatusUpdate({0},{1},{2})", OrderRef, StatusCode, StatusMsg);
        }
    }

    /// <summary>
    /// We use the [Serializable] attribute so we can send orders to the
    /// AutoTrader 'as is' in specific cases
    /// </summary>
    [Serializable]   
    public struct OrderValue : IEquatable<OrderValue>, IXmlSerializable, IPortableRepresentable
    {
        //standard DateTime format
        public static readonly string DATETIME_FORMAT = "dd/MM/yyyy HH:mm:ss";
        //`excel friendly` formatting
        private static readonly string DATETIME_FORMAT_EX = DATETIME_FORMAT.Replace("/", @"\/").Replace(":", @"\:");

        /// <summary>
        /// ClientID, ActiveCell, OrderRef and ID are carried along but take no part in Equals,
        /// GetHashCode, ToString or ToFormula. The XML round trip includes ID but not the other
        /// three.
        /// </summary>
        private string m_clientID;
        private string m_account;
        private string m_symbol;
        private string m_side;
        private double m_price;
        private double m_orderQty;
        /// <summary>
        /// Holds expiry text that the ten-argument constructor normalized with
        /// GetDefaultCultureDatetime. The ExpireTime setter and ReadXml store text exactly as
        /// given.
        /// </summary>
        private string m_expireDate;
        private string m_ordType;
        private double m_stopPx;
        private string m_timeInForce;       
        private Guid m_ID;
        private string m_orderRef;
        private string m_activeCell;

        public string ClientID
        {
            get { return m_clientID; }
            set { m_clientID = value; }
        }

        /// <summary>
        /// Writes the nine order fields in a fixed order as one L2Send call, keeping blank slots so
        /// argument positions stay stable. For example, Account "A", Symbol "S", Side "Buy", Price
        /// 10.5, OrderQty 100, OrdType "LMT", TimeInForce "DAY", no expiry and StopPx 0 give
        /// "L2Send(A,S,Buy,10.5,100,LMT,DAY,,)". Price and quantity use current-culture number
        /// formatting.
        /// </summary>
        public string ToFormula()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("L2Send(");
            sb.AppendFormat("{0}", Account);
            sb.AppendFormat(",{0}", Symbol);
            sb.AppendFormat(",{0}", Side);            
            sb.AppendFormat(",{0}", Price.ToString());
            sb.AppendFormat(",{0}", OrderQty.ToString());
            sb.AppendFormat(",{0}", OrdType);
            sb.AppendFormat(",{0}", TimeInForce);
            sb.AppendFormat(",{0}", (!string.IsNullOrEmpty(ExpireTime) ? ExpireTime : string.Empty));
            // A stop price of zero or below is written as an empty argument, so zero means no stop
            // price here.
            sb.AppendFormat(",{0}", (StopPx > 0 ? StopPx.ToString() : string.Empty));
            sb.Append(")");
            return sb.ToString();
        }

        public string Account
        {
            get { return m_account; }
            set { m_account = value; }
        }

        public string Symbol
        {
            get { return m_symbol; }
            set { m_symbol = value; }
        }

        public string Side
        {
            get { return m_side; }
            set { m_side = value; }
        }

        public double Price
        {
            get { return m_price; }
            set { m_price = value; }
        }

        public double OrderQty
        {
            get { return m_orderQty; }
            set { m_orderQty = value; }
        }

        public string ExpireTime
        {
            get { return m_expireDate; }
            set { m_expireDate = value; }
        }

        public string OrdType
        {
            get { return m_ordType; }
            set { m_ordType = value; }
        }

        public double StopPx
        {
            get { return m_stopPx; }
            set { m_stopPx = value; }
        }

        public string TimeInForce
        {
            get { return m_timeInForce; }
            set { m_timeInForce = value; }
        }


        public Guid ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }


        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        /// <summary>
        /// Struct assignment copies every field of copiedOrder, including ID, ActiveCell and
        /// ClientID, and then only the order reference is replaced. Since Equals ignores OrderRef,
        /// the copy still equals the original.
        /// </summary>
        public OrderValue(OrderValue copiedOrder, string orderRef)            
        {
            this = copiedOrder;

            m_orderRef = orderRef;
        }

        /// <summary>
        /// Constructor for ToOrderValue, ensures all fields are encapsulated
        /// </summary>
        public OrderValue(string account, string symbol, string side, double price, double orderQty, string expireDate, string ordType, double stopPx, string timeInForce, string activeCell)
        {
            // A struct constructor must assign every field before returning, which is why OrderRef
            // and ClientID are set to null explicitly.
            m_account = account;
            m_symbol = symbol;
            m_side = side;
            m_price = price;
            m_orderQty = orderQty;
            // Normalizing here means two orders whose expiry was written in different accepted
            // forms compare and hash as equal, since Equals compares the stored text.
            m_expireDate = GetDefaultCultureDatetime(expireDate);
            m_ordType = ordType;
            m_stopPx = stopPx;
            m_timeInForce = timeInForce;            
            // Each constructed order gets a new ID. ID does not affect equality, so two separately
            // built orders with the same fields are equal.
            m_ID = Guid.NewGuid();            
            m_activeCell = activeCell;
            m_orderRef = null;
            m_clientID = null;
        }

        /// <summary>
        /// Constructor for ToOrderValue, ensures all fields are encapsulated
        /// </summary>
        public OrderValue(string account, string symbol, string side, double price, double orderQty, string expireDate, string ordType, double stopPx, string timeInForce)
            : this(account, symbol, side, price, orderQty, expireDate, ordType, stopPx, timeInForce, null)
        { }

        /// <summary>
        /// Sometimes the expire date is formatted in a non default format.  This couples
        /// with the neccessity to format the expireDate using the convert function to retain
        /// sortability and update the cell back to the user
        /// </summary>
        /// <param name="origDatetime"></param>
        /// <returns></returns>
        private static string GetDefaultCultureDatetime(string origDatetime)
        {
            // Null or empty passes through unchanged. Text already in the stored form is read as
            // day first, whatever the current culture; any other text that DateTime.Parse cannot
            // read throws FormatException from the constructor.
            if (string.IsNullOrEmpty(origDatetime))
                return origDatetime;
            DateTime dt;
            // The escaped format makes '/' and ':' literal characters, so the exact parse does not
            // depend on the culture's separators. The DateTime.Parse fallback reads other text
            // under the current culture.
            if (!DateTime.TryParseExact(origDatetime, DATETIME_FORMAT_EX, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                dt = DateTime.Parse(origDatetime);
            // Output is always a two-digit day and month, four-digit year and 24-hour time with
            // slash and colon separators. A value already in this form therefore passes through
            // unchanged.
            return dt.ToString(DATETIME_FORMAT_EX);
        }

        /// <summary>
        /// A boxed OrderValue is compared field by field through Equals(OrderValue). Null or any
        /// other type is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (obj is OrderValue)
            {
                OrderValue other = (OrderValue)obj;
                return Equals(other);
            }
            else
                return false;
        }

        /// <summary>
        /// Convinience function
        /// </summary>
        private byte[] GetBytes(string s)
        {
            return System.Text.Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// A null string writes no bytes, the same as an empty one, so null and "" fields hash
        /// alike.
        /// </summary>
        private static void AddToStream(string val, Stream stream)
        {                
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(val ?? string.Empty);            
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void AddToStream(DateTime val, Stream stream)
        {
            byte[] bytes = BitConverter.GetBytes(val.ToBinary());
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void AddToStream(double val, Stream stream)
        {
            byte[] bytes = BitConverter.GetBytes(val);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Hashes only the nine fields Equals compares, in a fixed order, as UTF-8 text and raw
        /// double bytes. It takes the first four bytes of the SHA-1 digest as the int, so ID and
        /// OrderRef never change the hash. The digest is recomputed on every call.
        /// </summary>
        public override int GetHashCode()
        {            
            using (MemoryStream ms = new MemoryStream())
            {               
                AddToStream(Account, ms);               
                AddToStream(ExpireTime, ms);                
                AddToStream(OrderQty, ms);
                AddToStream(OrdType, ms);
                AddToStream(Price, ms);
                AddToStream(Side, ms);
                AddToStream(StopPx, ms);
                AddToStream(Symbol, ms);
                AddToStream(TimeInForce, ms);                
                // ComputeHash reads from the stream's current position, so without this rewind it
                // would hash an empty remainder.
                ms.Position = 0;
                using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
                {
                    byte[] result = sha.ComputeHash(ms);
                    return BitConverter.ToInt32(result, 0);
                }
            }
        }
        
        /// <summary>
        /// OrderValue is a struct, so neither operand can be null; both operators delegate to the
        /// nine-field Equals.
        /// </summary>
        public static bool operator ==(OrderValue a, OrderValue b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(OrderValue a, OrderValue b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Compares the nine trading fields with ==, strings ordinally and doubles numerically. ID,
        /// OrderRef, ClientID and ActiveCell are ignored.
        /// </summary>
        public bool Equals(OrderValue other)
        {
            return (other.Account == Account)
                && (other.ExpireTime == ExpireTime)
                && (other.OrderQty == OrderQty)
                && (other.OrdType == OrdType)
                && (other.Price == Price)
                && (other.Side == Side)
                && (other.StopPx == StopPx)
                && (other.Symbol == Symbol)
                && (other.TimeInForce == TimeInForce);
        }

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads attributes off the current element; the ExpireDate attribute fills ExpireTime as
        /// raw text without normalization. Price, OrderQty and StopPx are parsed under the current
        /// culture, so they must match what WriteXml produced. A missing numeric or ID attribute
        /// makes GetAttribute return null and the parse throw. ClientID, ActiveCell and OrderRef
        /// are not read and keep whatever the struct already held.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            Account = reader.GetAttribute("Account");
            Symbol = reader.GetAttribute("Symbol");
            Side = reader.GetAttribute("Side");
            Price = double.Parse(reader.GetAttribute("Price"));
            OrderQty = double.Parse(reader.GetAttribute("OrderQty"));
            ExpireTime = reader.GetAttribute("ExpireDate");
            OrdType = reader.GetAttribute("OrdType");
            StopPx = double.Parse(reader.GetAttribute("StopPx"));
            TimeInForce = reader.GetAttribute("TimeInForce");
            ID = new System.Guid(reader.GetAttribute("ID"));


            // Runs only after all attributes are read, because it moves the reader past the
            // element's start tag.
            reader.ReadStartElement();
        }

        /// <summary>
        /// Writes only attributes; the XML serializer opens and closes the enclosing element.
        /// Numbers use current-culture ToString, matching the parse in ReadXml when both sides
        /// share a culture.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Account", Account);
            writer.WriteAttributeString("Symbol", Symbol);
            writer.WriteAttributeString("Side", Side);
            writer.WriteAttributeString("Price", Price.ToString());
            writer.WriteAttributeString("OrderQty", OrderQty.ToString());
            writer.WriteAttributeString("ExpireDate", ExpireTime);
            writer.WriteAttributeString("OrdType", OrdType);
            writer.WriteAttributeString("StopPx", StopPx.ToString());
            writer.WriteAttributeString("TimeInForce", TimeInForce);            
            writer.WriteAttributeString("ID", ID.ToString());
        }

        #endregion

        /// <summary>
        /// Builds a semicolon-separated name=value list of the nine compared fields, with
        /// ExpireTime labelled ExpireDate as in the XML.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Account={0};", Account);
            sb.AppendFormat("Symbol={0};", Symbol);
            sb.AppendFormat("Side={0};", Side);
            sb.AppendFormat("Price={0};", Price);
            sb.AppendFormat("OrderQty={0};", OrderQty);
            sb.AppendFormat("ExpireDate={0};", ExpireTime);
            sb.AppendFormat("OrdType={0};", OrdType);
            sb.AppendFormat("StopPx={0};", StopPx);
            sb.AppendFormat("TimeInForce={0};", TimeInForce);
            return sb.ToString();
        }


        public string ActiveCell
        {
            get { return m_activeCell; }
            set { m_activeCell = value; }
        }
    }

    [Serializable]
    public class RequestClientTypeMsg : PortableMsg
    {
        public RequestClientTypeMsg()
        { }

        /// <summary>
        /// Returns a constant name; the message carries nothing beyond the base fields.
        /// </summary>
        public override string ToFormula()
        {
            return "RequestClientTypeMsg";
        }
    }

    /// <summary>
    /// This message flows from the client to the server - requesting some 
    /// known rtd topic be updated
    /// </summary>
    [Serializable]
    public class RequestOrderAvgPriceMsg : PortableMsg
    {     
        private string m_orderRef;

        public RequestOrderAvgPriceMsg()
        {
        }

        /// <summary>
        /// Leaves ActiveCell null; the two-argument constructor sets it.
        /// </summary>
        public RequestOrderAvgPriceMsg(string orderRef)
        {            
            OrderRef = orderRef;
        }

        public RequestOrderAvgPriceMsg(string cell, string orderRef)
        {
            this.ActiveCell = cell;            
            OrderRef = orderRef;
        }

        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        public override string ToFormula()
        {
            // OrderRef "R1" gives "RequestOrderAvgPrice(R1)".
            return String.Format("RequestOrderAvgPrice({0})", OrderRef);
        }
    }
}
