/*
 * Carries the new connection status and the client ID it concerns; OnConnStatusChanged creates one
 * each time it raises ConnStatusChanged.
 */
using System;

namespace L2AutoTradeCommn
{
    public class ConnectionStatusEventArgs : EventArgs
    {
        public readonly ConnectionStatus Status;

        public readonly String ClientID;

        public ConnectionStatusEventArgs(ConnectionStatus status, String clientID)
        {
            this.Status = status;
            this.ClientID = clientID;
        }
    }
}
