/*
 * Event data for a message box, carrying its header, text, button set and message type; all four
 * are set in the constructor and are read-only afterward.
 */
using System;

namespace SYVOLIA.CmostPlus.Basics
{
    public  class CustomMessageBoxEventArgs : EventArgs
    {
        public MessageButtons ButtonType { get; }
        public CmostMessageTypes MessageType { get; }
        public string Message { get; }
        public string Header { get; }

        public CustomMessageBoxEventArgs(string header, MessageButtons buttonType, CmostMessageTypes messageType, string message)
        {
            ButtonType = buttonType;
            MessageType = messageType;
            Message = message;
            Header = header;
        }
    }
}
