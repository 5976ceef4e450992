/*
 * Holds a serializable reply to a cancel-order request, keeping the cell and a text message, and
 * renders it as a call-like string.
 */
using System;
using System.Text;
namespace L2AutoTradeCommn
{
	[Serializable]
	public class CancelOrderResponseMsg:PortableMsg
	{
		public CancelOrderResponseMsg()
		{
		}
		public CancelOrderResponseMsg(string cell,string message)
		{
			ActiveCell  = cell;
			Message     = message;
		}

		private string _message;
		public string Message
		{
			get{return _message;}
			set{_message = value;}
		}

		public override string ToFormula()
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			sb.Append("CancelOrderResponseMsg(");
			// With ID 5 and message "done", this gives "CancelOrderResponseMsg(5, done)"; the cell
			// is left out.
			sb.AppendFormat("{0}, {1}",ID,_message);
			sb.Append(")");

			return sb.ToString();
		}
	}
}
