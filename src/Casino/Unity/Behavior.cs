/*
 * Provides a MonoBehaviour base class with an AssertTrue helper that throws a dedicated exception
 * when a condition is false. The exception message holds the formatted text and the method, file
 * and line of the code that called AssertTrue. Arguments that the formatted text does not already
 * show are appended as a list of tags.
 */
using System;
using System.Diagnostics;

using Wellezo.Casino;

using UnityEngine;

namespace Wellezo.Casino.Unity
{
    public class Behavior : MonoBehaviour
    {
        public class AssertionFailedException : Exception
        {
            public AssertionFailedException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// This is the frame index given to StackFrame inside FormatMessage. Frame 0 is
        /// FormatMessage and frame 1 is AssertTrue, so frame 2 is the method that called
        /// AssertTrue.
        /// </summary>
        private const int StackFramesToSkipInMessage = 2;

        /// <summary>
        /// The message is formatted only when the condition is false, so a passing check does no
        /// string work. The same args fill the placeholders and can also become tags.
        /// </summary>
        protected static void AssertTrue(bool condition, string message, params object[] args)
        {
            if (false == condition)
            {
                // Format the message.
                string formattedMessage = FormatMessage(message, args);

                // Append a basic message header.
                formattedMessage = string.Format("Behavior.AssertTrue failed, message={0}", formattedMessage);

                // Throw an exception.
                throw new AssertionFailedException(formattedMessage);
            }
        }

        /// <summary>
        /// Formats the message.
        /// </summary>
        /// <returns>The message.</returns>
        /// <param name="format">Format.</param>
        /// <param name="arguments">Arguments.</param>
        private static string FormatMessage(string format, params object[] arguments)
        {
            // Placeholders are filled first, so an argument used by the format already appears in
            // the text and is left out of the tags below.
            string messageString = string.Format(format, arguments);
            string lowerCaseMessageString = messageString.ToLower();

            // If there are arguments, create a comma separated tag string.
            string commaSeparatedTagString = string.Empty;
            if (null != arguments)
            {
                bool firstArgument = true;
                foreach (object argument in arguments)
                {
                    // If the argument exists in the mssae, don't append it as a tag;
                    string argumentString = argument.ToString();

                    // This is a case-insensitive substring test. For example, format "value={0}"
                    // with args (5, "audio") gives the text "value=5", so 5 is dropped and the
                    // tags read "audio".
                    if (false == lowerCaseMessageString.Contains(argumentString.ToLower()))
                    {
                        // A separator goes before every kept argument except the first, which
                        // gives the form "a, b".
                        if (false == firstArgument)
                        {
                            commaSeparatedTagString += ", ";
                        }

                        commaSeparatedTagString += argumentString;
                        firstArgument = false;
                    }

                }
            }

            // Both branches start with the method name, file and line of the caller's frame. Only
            // this branch adds the Tags=[...] suffix.
            if (commaSeparatedTagString.Length > 0)
            {
                // Get a stack frame in the the call stack.
                StackFrame frame = new StackFrame(StackFramesToSkipInMessage, true);

                var messageWithTags = string.Format("{0} {1}:{2} {3}: Tags=[{4}]",
                    frame.GetMethod().Name,
                    frame.GetFileName(),
                    frame.GetFileLineNumber(),
                    messageString,
                    commaSeparatedTagString);

                return messageWithTags;
            }
            else
            {
                StackFrame frame = new StackFrame(StackFramesToSkipInMessage, true);
                var message = string.Format("{0} {1}:{2} {3}",
                    frame.GetMethod().Name,
                    frame.GetFileName(),
                    frame.GetFileLineNumber(),
                    messageString);

                return message;
            }
        }
    }
}
