/*
 * Holds one message with its owner, type and text. The three-argument constructor stamps it with
 * the local current time and also stores that time as a tick offset from a fixed reference
 * instant. The parameterless constructor leaves every property at its default, so each can be set
 * one by one.
 */
using ReactiveUI.Fody.Helpers;
using System;

namespace CForce2.Engine
{
    public class ControllerMessage
    {
        static long ticks2000 = new DateTime(2000, 1, 1).Ticks;
        public long msgTicks { get; set; }  // ticks since 2000-01-01, for message comparison

        public DateTime Time { get; set; }
        public ControllerMessageTypes Type { get; set; }
        public ControllerMessageOwner Owner { get; set; }
        public string Message { get; set; }

        public string TimeLocal
        {
            get { return Time.ToString("yyy-MM-dd-HH:mm:ss"); }
        }

        public ControllerMessage()
        {
        }

        public ControllerMessage(ControllerMessageOwner owner, ControllerMessageTypes type, string message)
        {
            Time = DateTime.Now;
            // Both values come from the same DateTime.Now reading, so Time and msgTicks always
            // describe the same instant.
            msgTicks = Time.Ticks - ticks2000;

            this.Owner = owner;
            this.Type = type;
            this.Message = message;
        }
    }
}
