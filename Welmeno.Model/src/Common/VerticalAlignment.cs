/*
 * Holds one vertical profile as an ordered list of entities and works out PI points for its arc
 * entities. Entities come either from parsed text rows, which get a running number, or from Civil
 * 3D profile entities. CalculatePIPoints runs inside a transaction and picks each arc's method by
 * its position in the list.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using System;
using System.Collections.Generic;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Welmeno.Model.Common
{
    public class VerticalAlignment
    {
        public string Name
        {
            get;
            set;
        }

        public List<VerticalAlignmentEntity> Entities
        {
            get;
            set;
        }

        private int EntityCount //Counts Entites within Collection
        {
            get;
            set;
        }

        /// <summary>
        /// The stored name always gets "-profile" appended, so "A1" becomes "A1-profile".
        /// </summary>
        public VerticalAlignment(string name)
        {
            Name = name + "-profile";
            Entities = new List<VerticalAlignmentEntity>();
            // The counter starts at 1, so the first text-row entity is numbered 1.
            EntityCount = 1;
        }

        /// <summary>
        /// Each text row gets the current counter value, and the counter then goes up by one, so
        /// rows are numbered in the order they are added.
        /// </summary>
        public void AddEntity(string[] verticalAlignmentEntitystring, string lineNumber)
        {
            Entities.Add(new VerticalAlignmentEntity(verticalAlignmentEntitystring, EntityCount, lineNumber));
            EntityCount++; //Increment Entity Counter
        }

        /// <summary>
        /// Entities built from profile objects take no number and leave the counter unchanged.
        /// </summary>
        public void AddEntity(ProfileEntity entity)
        {
            Entities.Add(new VerticalAlignmentEntity(entity));
        }

        public void CalculatePIPoints()
        {
            TransactionHelper.Wrap(
                ta =>
                {
                    #region Open Stuff

                    BlockTable bt = ta.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btrMs = ta.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    #endregion

                    for (int i = 0; i <= Entities.Count - 1; i++)
                    {
                        // Only arc entities are handled. An arc at index 0 with station 0 that is
                        // not the last entity uses the complex method. Any other arc that is not
                        // last uses the simple method with its successor. A last arc uses the
                        // complex method. With three arcs, the first at station 0, the results are
                        // complex, simple with entity 2, and complex.
                        VerticalAlignmentEntity entity = Entities[i];

                        // Special if first is a Arce
                        if (i == 0 && entity.Type == VerticalAlignmentEntityType.Arcc && i != Entities.Count - 1 && entity.Station == 0)
                        {
                            entity.CalculatePIThroughTheComplexMethod();
                        }

                        // Simple Algorithm
                        else if (entity.Type == VerticalAlignmentEntityType.Arcc && i != Entities.Count - 1)
                        {
                            entity.CalculatePIThroughSimpleAlgorithm(Entities[i + 1]);
                        }

                        // Standardfall wenn ARC letztes Profilelement
                        else if (entity.Type == VerticalAlignmentEntityType.Arcc && i == Entities.Count - 1)
                        {
                            entity.CalculatePIThroughTheComplexMethod();
                        }

                    }
                }, false, false, false);
        }


    }
}
