/*
 * Carries a session notification made of a session id, notification code, result code and message
 * text; Message is marked to marshal as a wide-character string pointer.
 */
using System.Runtime.InteropServices;
using Shared.Interops;

namespace Brirelor.Models
{
    public class SPMessage
    {
        public uint sesId;
        public SPNotificationType notifyCode;
        public HRESULT hr;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Message;

        public SPMessage(uint sesID, SPNotificationType nCode, HRESULT res, string msg)
        {
            sesId = sesID;
            notifyCode = nCode;
            hr = res;
            Message = msg;
        }
    }
}
