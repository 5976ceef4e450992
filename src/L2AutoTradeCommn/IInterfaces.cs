/*
 * Declares shared enums and contracts: kinds of client, connection status steps, log severity
 * levels, values that can render themselves as a formula, and a socket client.
 */
using System;

namespace L2AutoTradeCommn
{
    public enum ClientType
    {
        L2TradingAddIn,
        RemotableLogger        
    }
    public enum ConnectionStatus
    {
        None,
        ClientDisconnected,
        AllDisconnected,
        Listening,
        ClientAccepted,
        BeginConnect,
        ClientConnected,
        DataReceived,
        SendingMsg
    }

    public enum LogLevel
    {
        /// <summary>
        /// All at -1 sits below Debug and Off at 5 above Critical, so both ends bracket the five
        /// real levels.
        /// </summary>
        All = -1,
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Critical = 4,
        Off = 5
    }

    public interface IPortableRepresentable
    {
        /// <summary>
        /// Implementers expose identity through ID and ClientID, and ToFormula gives the formula
        /// form of the value.
        /// </summary>
        string ActiveCell { get; }
        Guid ID { get; }
        string ClientID { get; set; }
        string ToFormula();
    }

    public interface IProcessQuery
    {
        bool IsL2AppDomain { get; }
    }

    public interface ISocketClient : IDisposable
    {
        event EventHandler<SocketClient.DataReceivedEventArgs> DataReceived;
        event EventHandler ConnectionError;
        void Connect();
        event EventHandler<ConnectionStatusEventArgs> ConnStatusChanged;
        void UpdateWorkbookWorkerMap( string workbook, string workerID );
        void SendMessage( IPortableRepresentable value );
        /// <summary>
        /// This overload names one recipient, while the other overload takes no recipient.
        /// </summary>
        void SendMessage( IPortableRepresentable value, string recipientID );
    }
}
