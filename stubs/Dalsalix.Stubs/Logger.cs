// Stand-in for the maker's Dalsalix.Ecap.Logger.Contract package: the members this library calls,
// and a console implementation for callers.
using System;

namespace Dalsalix.Ecap.Logger.Contract
{
    public interface ILog
    {
        void Info(string message);

        void InfoException(string message, Exception exception);
    }

    public class ConsoleLog : ILog
    {
        public void Info(string message)
        {
            Console.WriteLine(message);
        }

        public void InfoException(string message, Exception exception)
        {
            Console.WriteLine(message + Environment.NewLine + exception);
        }
    }
}
