// Stand-in for Prism 4's logging (Microsoft.Practices.Prism.Logging), written from how the program
// calls it.
using System;
using System.IO;

namespace Microsoft.Practices.Prism.Logging
{
    public enum Category { Debug, Exception, Info, Warn }

    public enum Priority { None, High, Medium, Low }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>Writes each entry as one line to a text writer.</summary>
    public class TextLogger : ILoggerFacade
    {
        private readonly TextWriter _writer;

        public TextLogger(TextWriter writer)
        {
            _writer = writer;
        }

        public void Log(string message, Category category, Priority priority)
        {
            _writer.WriteLine("{0:u} {1}({2}): {3}", DateTime.Now, category.ToString().ToUpperInvariant(), priority, message);
            _writer.Flush();
        }
    }
}
