using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;

namespace AutoCAD.Extensions.EditorInput
{
    public class PromptUIntOptions : PromptOptions
    {
        /// <summary>
        /// Returned with the Keyword status and with non-OK statuses; it is not checked against the
        /// limits.
        /// </summary>
        public uint DefaultValue;

        public uint UpperLimit = uint.MaxValue;

        public uint LowerLimit;

        /// <summary>
        /// Creates a new instance of the PromptUIntOptions class
        /// with the specified message.
        /// </summary>
        /// <param name="message">The message to be displayed</param>
        public PromptUIntOptions(string message)
            : base(message)
        {
        }
    }

    public class PromptUIntResult : PromptResult
    {
        public uint Value { get; set; }

        /// <summary>
        /// The string result is the decimal text of the value.
        /// </summary>
        public PromptUIntResult(uint value, PromptStatus status)
            : this(value, status, value.ToString())
        {
        }

        public PromptUIntResult(uint value, PromptStatus status, string stringResult)
            : base(status, stringResult)
        {
            Value = value;
        }
    }
}
