using System;

namespace L2AutoTradeCommn
{
    // 根据订单号获取已经交易的数量
    [Serializable]
    public class RequestOrderFilledSizeMsg : PortableMsg
    {
        /// <summary>
        /// Order reference the filled quantity is requested for; unset when the parameterless
        /// constructor is used.
        /// </summary>
        private string m_orderRef;

        public RequestOrderFilledSizeMsg()
        {
        }

        public RequestOrderFilledSizeMsg(string orderRef)
        {
            this.OrderRef = orderRef;
        }

        /// <summary>
        /// Cell is stored in ActiveCell so the reply can be tied back to the requesting cell.
        /// </summary>
        public RequestOrderFilledSizeMsg(string cell, string orderRef)
        {
            this.ActiveCell = cell;
            this.OrderRef = orderRef;
        }

        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        /// <summary>
        /// The formula text is built directly from OrderRef with no quoting, so a null reference
        /// yields "RequestOrderFilledSize()".
        /// </summary>
        public override string ToFormula()
        {
            return string.Format("RequestOrderFilledSize({0})", this.OrderRef);
        }
    }

    // 根据订单号获取未交易的数量
    [Serializable]
    public class RequestOrderSizeLeftMsg : PortableMsg
    {
        private string m_orderRef;

        public RequestOrderSizeLeftMsg()
        {
        }

        public RequestOrderSizeLeftMsg(string orderRef)
        {
            this.OrderRef = orderRef;
        }

        public RequestOrderSizeLeftMsg(string cell, string orderRef)
        {
            this.ActiveCell = cell;
            this.OrderRef = orderRef;
        }

        public string OrderRef
        {
            get { return m_orderRef; }
            set { m_orderRef = value; }
        }

        /// <summary>
        /// Same shape as the filled-size request; a null OrderRef yields "RequestOrderSizeLeft()".
        /// </summary>
        public override string ToFormula()
        {
            return string.Format("RequestOrderSizeLeft({0})", this.OrderRef);
        }
    }

    // 客户端类型回应
    [Serializable]
    public class RespondClientTypeMsg : PortableMsg
    {
        private int _clientType;

        public RespondClientTypeMsg()
        {
        }

        public RespondClientTypeMsg(int clientType)
        {
            _clientType = clientType;
        }

        public int ClientType
        {
            get { return _clientType; }
            set { _clientType = value; }
        }

        /// <summary>
        /// Returns a fixed name rather than a call with the client type, so the type value never
        /// appears in the formula.
        /// </summary>
        public override string ToFormula()
        {
            return "RespondClientTypeMsg";
        }
    }
}
