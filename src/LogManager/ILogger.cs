/*
 * Minimal logging contract with three levels; errors take the exception along with the message.
 */
using System;

namespace LogManager
{
    public interface ILogger
    {
        void Info(string message);
        void Warning(string message);
        void Error(Exception exception, string message);
    }
}
