// Stand-in for Fiddler, the web-debugging proxy that loads the extension: the extension
// interfaces and the attribute that Fiddler looks for, with the members the extension calls.
using System;

namespace Fiddler
{
    public interface IFiddlerExtension
    {
        void OnLoad();
        void OnBeforeUnload();
    }

    public interface IAutoTamper : IFiddlerExtension
    {
        void AutoTamperRequestBefore(Session oSession);
        void AutoTamperRequestAfter(Session oSession);
        void AutoTamperResponseBefore(Session oSession);
        void AutoTamperResponseAfter(Session oSession);
        void OnBeforeReturningError(Session oSession);
    }

    public interface IHandleExecAction
    {
        bool OnExecAction(string sCommand);
    }

    /// The host loads an extension assembly only when it carries this attribute.
    [AttributeUsage(AttributeTargets.Assembly)]
    public class RequiredVersionAttribute : Attribute
    {
        public RequiredVersionAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; private set; }
    }

    public static class Utilities
    {
        /// Splits a command line into words; double quotes hold a word together.
        public static string[] Parameterize(string sCommand)
        {
            var words = new System.Collections.Generic.List<string>();
            string word = null;
            bool quoted = false;
            foreach (char c in sCommand ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    word = word ?? "";
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word != null) words.Add(word);
                    word = null;
                }
                else
                {
                    word = (word ?? "") + c;
                }
            }
            if (word != null) words.Add(word);
            return words.ToArray();
        }
    }
}
