using Autodesk.AutoCAD.EditorInput;

namespace AutoCAD.Extensions.EditorInput
{
    /// <summary>
    /// Represents the result of a prompt operation in the AutoCAD editor.
    /// </summary>
    public class PromptResult
    {
        /// <summary>
        /// Gets the status of the prompt operation.
        /// </summary>
        public PromptStatus Status { get; }

        /// <summary>
        /// Gets the result string of the prompt operation.
        /// </summary>
        public string? StringResult { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PromptResult"/> class.
        /// </summary>
        /// <param name="status">The status of the prompt operation.</param>
        /// <param name="stringResult">The result string of the prompt operation.</param>
        public PromptResult(PromptStatus status, string? stringResult)
        {
            // Both values are fixed here, since neither property has a setter. StringResult is
            // stored as given and may be null.
            Status = status;
            StringResult = stringResult;
        }
    }
}
