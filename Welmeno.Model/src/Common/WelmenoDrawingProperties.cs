/*
 * Holds the language, grid and creator values that GetAllWelmenoProperties reads from the drawing.
 */
namespace Welmeno.Model.Common
{
    public class WelmenoDrawingProperties
    {
        public string Language { get; set; }
        public string Grid { get; set; }
        public string Creator { get; set; }

        public WelmenoDrawingProperties(string language, string grid, string creator)
        {
            Language = language;
            Grid = grid;
            Creator = creator;
        }
    }
}
