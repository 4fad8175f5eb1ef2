/*
 * Carries the outcome of a logging call back to the caller as a success flag plus two optional
 * texts: a caller-facing message and a system message. The exception constructor fills the system
 * message from the stack trace followed by the exception message. The parameterless form means
 * success. ToString folds all three fields into one line, so a result can itself be logged.
 */
using System;

namespace NorlaTor
{
    public class LoggerResult
    {
        public LoggerResult()
        {
            this.Success = true;
        }

        public LoggerResult(bool success, string myMsg, string sysMsg)
        {
            this.Success = success;
            this.CustomMessage = myMsg;
            this.SystemMessage = sysMsg;
        }

        public LoggerResult(bool success, string myMsg)
        {
            this.Success = success;
            this.CustomMessage = myMsg;
        }

        public LoggerResult(bool success, string myMsg, System.Exception x)
        {
            this.Success = success;
            this.CustomMessage = myMsg;
            // x must not be null, and the two texts are joined with no separator between them.
            this.SystemMessage = x.StackTrace + x.Message;
        }

        public bool Success { get; set; }
        public string CustomMessage { get; set; }
        public string SystemMessage { get; set; }

        /// <summary>
        /// Override of ToString just to make debugging easier.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Success=" + this.Success + " CustomMessage=" + this.CustomMessage + " SystemMessage=" + this.SystemMessage;
        }
    }
}
