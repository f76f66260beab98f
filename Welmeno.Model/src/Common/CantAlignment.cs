using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welmeno.Model.Common
{
    /// <summary>
    /// Cant (superelevation) elements of one track, the counterpart of the horizontal and vertical
    /// elements.
    /// </summary>
    public class CantAlignment
    {
        public string Name
        {
            get;
            set;
        }

        public List<CantAlignmentEntity> Entities
        {
            get;
            set;
        }

        private int EntityCount //Counts Entites within Collection
        {
            get;
            set;
        }

        public CantAlignment(string name)
        {
            Name = name;
            Entities = new List<CantAlignmentEntity>();
            EntityCount = 1;
        }

        /// <summary>
        /// One "Q" line of the exchange file.
        /// </summary>
        public void AddEntity(string[] cantAlignmentEntitystring, string lineNumber)
        {
            Entities.Add(new CantAlignmentEntity(cantAlignmentEntitystring, EntityCount, lineNumber));
            EntityCount++; //Increment Entity Counter
        }

        /// <summary>
        /// One entity per run between two neighbouring cant critical stations of the alignment, with
        /// the applied cant at both ends in mm (positive when the left rail is higher) and the design
        /// speed that applies at the start of the run.
        /// </summary>
        public void AddEntity(Alignment alignment)
        {
            var stations = alignment.CANTCriticalStaitons.OrderBy(s => s.Station).ToList();
            var speeds = alignment.DesignSpeeds.OrderBy(s => s.Station).ToList();

            for (int i = 0; i < stations.Count - 1; i++)
            {
                CANTCriticalStation start = stations[i];
                CANTCriticalStation end = stations[i + 1];
                if (start.Station.Equals3DigitPrecision(end.Station))
                {
                    continue;
                }

                double speed = 0;
                DesignSpeed designSpeed = speeds.LastOrDefault(s => s.Station <= start.Station || s.Station.Equals3DigitPrecision(start.Station));
                if (designSpeed != null)
                {
                    speed = designSpeed.Value;
                }

                Entities.Add(new CantAlignmentEntity(start.Station, end.Station - start.Station, GetCant(start), GetCant(end), speed));
            }
        }

        private static double GetCant(CANTCriticalStation station)
        {
            double cant = Math.Abs(station.AppliedCANT * 1000);
            if (station.LeftRailElevationDifference < station.RightRailElevationDifference)
            {
                cant = -cant;
            }
            return cant;
        }
    }
}
