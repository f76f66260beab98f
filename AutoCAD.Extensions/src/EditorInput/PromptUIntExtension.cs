/*
 * Prompts for an unsigned integer through a keyword prompt that accepts arbitrary text. It loops
 * until the reply is a keyword, a number within the options' inclusive limits, or a status other
 * than OK. Each failed attempt prepends an explanation to the original message and prompts again;
 * results that are not numbers carry the options' DefaultValue.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using System.Linq;
using System;

namespace AutoCAD.Extensions.EditorInput
{
    public static class PromptUIntExtension
    {
        public static PromptUIntResult GetUInt(this Editor editor, PromptUIntOptions options)
        {
            var promptOptions = new PromptKeywordOptions(options.Message)
            {
                AllowNone = true,
                AllowArbitraryInput = true,
                AppendKeywordsToMessage = options.AppendKeywordsToMessage
            };

            foreach (Keyword keyword in options.Keywords)
                promptOptions.Keywords.Add(keyword.GlobalName, keyword.LocalName, keyword.DisplayName, keyword.Visible, keyword.Enabled);

            while (true)
            {
                var promptResult = editor.GetKeywords(promptOptions);
                switch (promptResult.Status)
                {
                    // OK here means arbitrary text was typed; it falls through to the keyword and
                    // number checks below.
                    case PromptStatus.OK:
                        break;
                    case PromptStatus.Keyword:
                        return new PromptUIntResult(options.DefaultValue, PromptStatus.Keyword, promptResult.StringResult);
                    default:
                        // Cancel, None and any other status end the loop with the default value.
                        return new PromptUIntResult(options.DefaultValue, promptResult.Status, promptResult.StringResult);
                }

                // A typed keyword comes back as its global name, which counts as a keyword reply.
                if (promptOptions.Keywords.Cast<Keyword>().Any(kw => kw.GlobalName == promptResult.StringResult))
                    return new PromptUIntResult(options.DefaultValue, PromptStatus.Keyword, promptResult.StringResult);

                try
                {
                    // Parsing uses the current culture. Negative or oversized input, e.g. "-1" or
                    // "5000000000", throws, and the exception's message is shown on the next
                    // prompt.
                    uint value = uint.Parse(promptResult.StringResult);
                    if (options.LowerLimit <= value && value <= options.UpperLimit)
                        return new PromptUIntResult(value, PromptStatus.OK);

                    // The message is rebuilt from options.Message each time, so warnings do not
                    // pile up: with limits 1 and 10, entering 12 shows "Value must be between 1
                    // and 10" above the original prompt.
                    promptOptions.Message
                        = "Value must be between " + options.LowerLimit.ToString() + " and " + options.UpperLimit.ToString() + "\n"
                        + options.Message;
                }
                catch (Exception ex)
                {
                    promptOptions.Message = ex.Message + "\n" + options.Message;
                }
            }
        }
    }
}
