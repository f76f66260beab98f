using System;

namespace Welmeno.Model.Common
{
    /// <summary>
    /// One cant run: start station, length, cant at start and end in mm, design speed.
    /// </summary>
    public class CantAlignmentEntity
    {
        public string Prefix { get; set; }

        public double Metraege { get; set; }

        public double Length { get; set; }

        public double StartCant { get; set; }

        public double EndCant { get; set; }

        public double Speed { get; set; }

        public int EntityID { get; set; }

        public string LineNumber { get; set; }

        /// <summary>
        /// Expects six fields in the order prefix, Metraege, length, start cant, end cant, speed,
        /// as WriteCANTEntities writes them. A short row or a non-numeric field throws.
        /// </summary>
        public CantAlignmentEntity(string[] cantAlignmentEntitystring, int entityID, string lineNumber)
        {
            LineNumber = lineNumber;

            Prefix = cantAlignmentEntitystring[0];
            Metraege = Convert.ToDouble(cantAlignmentEntitystring[1], System.Globalization.CultureInfo.InvariantCulture);
            Length = Convert.ToDouble(cantAlignmentEntitystring[2], System.Globalization.CultureInfo.InvariantCulture);
            StartCant = Convert.ToDouble(cantAlignmentEntitystring[3], System.Globalization.CultureInfo.InvariantCulture);
            EndCant = Convert.ToDouble(cantAlignmentEntitystring[4], System.Globalization.CultureInfo.InvariantCulture);
            Speed = Convert.ToDouble(cantAlignmentEntitystring[5], System.Globalization.CultureInfo.InvariantCulture);
            EntityID = entityID;
        }

        public CantAlignmentEntity(double metraege, double length, double startCant, double endCant, double speed)
        {
            Prefix = "Q";
            Metraege = Math.Round(metraege, 5);
            Length = Math.Round(length, 5);
            StartCant = Math.Round(startCant, 5);
            EndCant = Math.Round(endCant, 5);
            Speed = Math.Round(speed, 5);
        }
    }
}
