/*
 * Builds rail-type Civil 3D alignments in the working drawing from the ordered line, arc and
 * transition-spiral entities of a HorizontalAlignment or a KilometerAlignment. Each public builder
 * runs inside TransactionHelper.Wrap: it creates an empty alignment, appends alignment entities
 * for the input entities in order, and then calls AddSpiralifFirst for any leading spirals the
 * loop had to defer. The IsFollowTangent flag picks between attaching later entities by length and
 * radius, or placing each one as fixed geometry from the input coordinates. Angle conversion, arc
 * end point and PI helpers supply the geometry, and GetIntersectionPoint returns Point3d.Origin as
 * a no-result value that the spiral code tests for. After the transaction the new alignment's
 * ObjectId gets the source data attached and is returned.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static AutoCAD.Extensions.Civil.CreateAlignmentAndProfiles;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Welmeno.Model.Common;

/// <summary>
/// Every member is static and the class has no fields, so state passed between steps travels only
/// through the Alignment being built and the IsAlreadyAdded flag on each TopoAlignmentEntity.
/// </summary>
public class CivilAlignment
{
    /// <param name="WelmenoAlignment"> Welmeno Horizontal Alignment</param>
    public static ObjectId CreateCivilAlignmentNewMethod(HorizontalAlignment WelmenoAlignment, ObjectId LayerID, string AlignmentStyle, string AlignmentLabelSetStyle, bool IsFollowTangent)
    {
        // Stays ObjectId.Null, the default, when the input is empty or Alignment.Create does not
        // complete. Otherwise it holds the new alignment's id, even if some entities failed to
        // add. The transaction lambda captures this variable, and that is how the id leaves it.
        ObjectId AlignmentID = default;
        if (WelmenoAlignment.Entities.Count == 0)
        {
            return AlignmentID;
        }

        // All database work runs in this wrapped transaction. The try below turns a failure into a
        // message box, and the folder assignment after it still runs in the same transaction
        // either way.
        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
      {
          try
          {
              var doc = CivilDocument.GetCivilDocument(Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase);
              ObjectId id_alignmentStyle = CivilHelper.GetAlignmentStyleId(ta, AlignmentStyle);
              ObjectId id_alignmentLabelStyle = CivilHelper.GetAlignmentlabelSetId(ta, AlignmentLabelSetStyle);
              // GetNewName strips special characters and asks for the next unused alignment name,
              // so importing the same source twice gives two alignments with distinct names.
              string AlignmentName = GetNewName(WelmenoAlignment.Name);

              // The alignment is created empty, with no site (ObjectId.Null) and of rail type. The
              // loop below appends its entities in input order.
              AlignmentID = Alignment.Create(doc, AlignmentName, ObjectId.Null, LayerID, id_alignmentStyle, id_alignmentLabelStyle, AlignmentType.Rail);
              Alignment al = (Alignment)ta.GetObject(AlignmentID, OpenMode.ForWrite);
              al.Description = WelmenoAlignment.Description;
              al.ImportLabelSet(AlignmentLabelSetStyle);

              // PrevEntity and NextEntity are the raw neighbours in the input list. The entities
              // actually placed are read back from al.Entities, which can hold fewer items when
              // leading spirals were deferred or an entity failed to add.
              for (int i = 0; i <= WelmenoAlignment.Entities.Count - 1; i++)
              {
                  // Each entity has its own try, so one bad entity is reported and skipped without
                  // stopping the rest of the alignment.
                  TopoAlignmentEntity Entity = WelmenoAlignment.Entities[i];
                  try
                  {
                      TopoAlignmentEntity PrevEntity = null;
                      if (i != 0)
                          PrevEntity = WelmenoAlignment.Entities[i - 1];

                      TopoAlignmentEntity NextEntity = null;
                      if (i != WelmenoAlignment.Entities.Count - 1)
                          NextEntity = WelmenoAlignment.Entities[i + 1];

                      // In follow-tangent mode only the first placed line or arc is positioned by
                      // coordinates. Later lines and arcs attach to the last placed entity and are
                      // sized by length or radius, so their input start points are not used.
                      if (IsFollowTangent)
                      {
                          if (Entity.Type == TopoAlignmentEntityType.StraightLineD)
                          {
                              // Covers the first line, and also the first one placed after leading
                              // spirals were deferred. It is fixed between its own start and the
                              // next entity's start.
                              if (i == 0 || al.Entities.Count == 0)
                              {
                                  if (NextEntity != null)
                                  {
                                      al.Entities.AddFixedLine(Entity.StartPoint, NextEntity.StartPoint);
                                  }
                                  else
                                  {
                                      // The last input entity has no next start, so its end is
                                      // projected along the azimuth instead. Example: azimuth 0
                                      // and length 100 from (1000,2000) give a direction angle of
                                      // π/2, the X axis turns to (0,1), and the end point is
                                      // (1000,2100).
                                      double AzimuthAngle = ConvertDirectionAngle(Entity.AzimuthAngleRadians);
                                      Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
                                      direction = direction.RotateBy(AzimuthAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                                      Vector3d Vector = direction.MultiplyBy(Entity.Length);
                                      Point3d NextPoint = Entity.StartPoint.Add(Vector);
                                      al.Entities.AddFixedLine(Entity.StartPoint, NextPoint);
                                  }
                              }
                              else
                              {
                                  // A floating line gets only the previous entity id and its
                                  // length, and takes its position and bearing from the entity it
                                  // attaches to.
                                  al.Entities.AddFloatingLine(al.Entities[al.Entities.Count - 1].EntityId, Entity.Length);
                              }
                          }
                          else if (Entity.Type == TopoAlignmentEntityType.ArcC)
                          {
                              // A negative StartRadius marks a counterclockwise arc. The sign is
                              // dropped wherever the radius is passed to the API. Example: -500
                              // gives IsClockwise false and a radius of 500.
                              bool IsClockwise = true;
                              if (Entity.StartRadius < 0)
                              {
                                  IsClockwise = false;
                              }

                              // ConvertAngle maps the azimuth to 360° minus it. The signed radius
                              // vector is then laid off from the start point along that angle to
                              // give CenterPoint, so a negative radius points the opposite way.
                              double Angle = ConvertAngle(Entity.AzimuthAngleRadians);
                              Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
                              direction = direction.RotateBy(Angle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                              Vector3d Vector = direction.MultiplyBy(Entity.StartRadius);
                              Point3d CenterPoint = Entity.StartPoint.Add(Vector);

                              // Rotation is the central angle in radians and sets the large-arc
                              // flag. Example: length 400 on radius 100 gives 4 rad, which is
                              // above π, so IsLarge is true. Length 300 gives 3 rad, and IsLarge
                              // stays false.
                              double rotation = Entity.Length / Math.Abs(Entity.StartRadius);

                              bool IsLarge = false;
                              if (rotation > (Math.PI))
                              {
                                  IsLarge = true;
                              }

                              // The end point is the next entity's start when there is a next
                              // entity. Only the final arc computes its end with GetEndPoint from
                              // the centre, radius and length.
                              Point3d NextPoint = default;
                              if (NextEntity == null)
                              {
                                  NextPoint = GetEndPoint(Entity.StartPoint, CenterPoint, Math.Abs(Entity.StartRadius), Entity.Length, IsClockwise);
                              }
                              else
                              {
                                  NextPoint = NextEntity.StartPoint;
                              }
                              // PreviousIndex is -1 when nothing has been placed yet, and
                              // otherwise the id of the last placed entity. It is handed to the
                              // fixed-curve call as the previous entity.
                              int PreviousIndex = 0;
                              if (al.Entities.Count == 0)
                              {
                                  PreviousIndex = -1;
                              }
                              else
                              {
                                  PreviousIndex = al.Entities[al.Entities.Count - 1].EntityId;
                              }

                              // Only an arc placed first is fixed by start point, end point and
                              // radius. A later arc floats on the last placed entity with radius
                              // and length, so CenterPoint and NextPoint go unused for it.
                              if (i == 0 || al.Entities.Count == 0)
                              {
                                  al.Entities.AddFixedCurve(PreviousIndex, Entity.StartPoint, NextPoint, Math.Abs(Entity.StartRadius), IsClockwise, IsLarge);
                              }
                              else
                              {
                                  al.Entities.AddFloatingCurve(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(Entity.StartRadius), Entity.Length, CurveParamType.Radius, IsClockwise);
                              }
                          }
                          else if (Entity.Type == TopoAlignmentEntityType.TransitionCurveR)
                          {
                              double AzimuthAngle = ConvertDirectionAngle(Entity.AzimuthAngleRadians);
                              double StartRadius = Entity.StartRadius;
                              double EndRadius = Entity.EndRadius;
                              // Spiral radii go through three steps: the sign sets the turn
                              // direction, a magnitude of 0.01 or less becomes +∞ to stand for the
                              // straight end, and Math.Abs strips the sign when the value is
                              // passed on. Example: StartRadius 0 and EndRadius -600 give
                              // IsClockwise false, with +∞ and 600 passed.
                              bool IsClockwise = true;
                              if (Entity.StartRadius < 0 || Entity.EndRadius < 0)
                              {
                                  IsClockwise = false;
                              }
                              if (Math.Abs(Entity.StartRadius) <= 0.01)
                              {
                                  StartRadius = double.PositiveInfinity;
                              }
                              if (Math.Abs(Entity.EndRadius) <= 0.01)
                              {
                                  EndRadius = double.PositiveInfinity;
                              }

                              // A spiral met before anything is placed has nothing to attach to,
                              // so it is only flagged as not added. AddSpiralifFirst places such
                              // spirals after the loop when they lead the input list.
                              if (i == 0 || al.Entities.Count == 0)
                              {
                                  Entity.IsAlreadyAdded = false;
                              }
                              else if (DoubleExtensions.Equals2DigitPrecision(Entity.StartRadius, PrevEntity.EndRadius) || i == WelmenoAlignment.Entities.Count - 1)
                              {
                                  // Taken when DoubleExtensions.Equals2DigitPrecision accepts the
                                  // spiral's start radius and the previous input entity's end
                                  // radius as equal, or when this is the last entity. PrevEntity
                                  // is non-null here because the i == 0 case went to the branch
                                  // above. The spiral then floats on the last placed entity with
                                  // only its end radius and length.
                                  al.Entities.AddFloatSpiral(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(EndRadius), Entity.Length, IsClockwise, SpiralType.Clothoid);
                                  Entity.IsAlreadyAdded = true;
                              }
                              else
                              {
                                  // Otherwise the spiral is fixed. It starts at the end of the
                                  // last placed entity with Z set to 0, and its PI is where a line
                                  // through that start along this spiral's azimuth crosses a line
                                  // through the next entity's start along that entity's azimuth.
                                  // NextEntity is non-null here because the last entity took the
                                  // floating branch.
                                  AlignmentCurve PreviousEntity = (AlignmentCurve)al.Entities[al.Entities.Count - 1];
                                  Point3d PreviousPoint = new Point3d(PreviousEntity.EndPoint.X, PreviousEntity.EndPoint.Y, 0);
                                  double NextAngle = ConvertDirectionAngle(NextEntity.AzimuthAngleRadians);
                                  // The search lines reach four spiral lengths each way from their
                                  // points. Example: a 60 m spiral searches 240 m on each side.
                                  Point3d PIPoint = GetPIPoint(PreviousPoint, AzimuthAngle, NextEntity.StartPoint, NextAngle, Entity.Length * 4);
                                  AlignmentCurve spiral = null;
                                  // GetPIPoint returns Point3d.Origin when the tangents do not
                                  // cross within reach, for example when they are parallel. The
                                  // spiral is then fixed from the previous entity using radii and
                                  // length alone.
                                  if (!PIPoint.Equals(Point3d.Origin))
                                  {
                                      spiral = al.Entities.AddFixedSpiral(al.Entities[al.Entities.Count - 1].EntityId, PreviousPoint, PIPoint, Math.Abs(StartRadius), Math.Abs(EndRadius), Entity.Length, IsClockwise, SpiralType.Clothoid);
                                  }
                                  else
                                  {
                                      spiral = al.Entities.AddFixedSpiral(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(StartRadius), Math.Abs(EndRadius), Entity.Length, SpiralType.Clothoid);
                                  }
                                  // When the returned spiral's EntityType prints as -1, a floating
                                  // spiral with the end radius and length is added on the last
                                  // placed entity.
                                  if (spiral.EntityType.ToString() == "-1")
                                  {
                                      spiral = al.Entities.AddFloatSpiral(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(EndRadius), Entity.Length, IsClockwise, SpiralType.Clothoid);
                                  }
                                  // The flag keeps this spiral out of the leading run that
                                  // AddSpiralifFirst collects.
                                  Entity.IsAlreadyAdded = true;
                              }
                          }
                      }
                      else
                      {
                          // Coordinate mode places every line, arc and spiral as fixed geometry
                          // from the input points. The start is moved onto the last placed
                          // entity's end whenever the two are more than 0.0001 apart.
                          Point3d PreviousPoint = default;
                          if (i != 0 && al.Entities.Count != 0)
                          {
                              AlignmentCurve PreviousEntity = (AlignmentCurve)al.Entities[al.Entities.Count - 1];
                              PreviousPoint = new Point3d(PreviousEntity.EndPoint.X, PreviousEntity.EndPoint.Y, 0);
                          }
                          Point3d StartPoint1 = Entity.StartPoint;

                          // PreviousPoint keeps its default of (0,0,0) when nothing has been
                          // placed, so the comparison with Point3d.Origin stands for "no previous
                          // entity". An entity ending exactly at the origin is handled the same
                          // way. Example: a previous end of (100,50) and an input start of
                          // (100.0003,50) are 0.0003 apart, so the start becomes (100,50).
                          if (PreviousPoint != Point3d.Origin)
                          {
                              if (Entity.StartPoint.DistanceTo(PreviousPoint) > 0.0001)
                              {
                                  StartPoint1 = PreviousPoint;
                              }
                          }

                          // A line runs from the possibly moved start to the next entity's start.
                          // Only the last line uses the projected end, which is computed from the
                          // input start point along the azimuth.
                          if (Entity.Type == TopoAlignmentEntityType.StraightLineD)
                          {
                              double AzimuthAngle = ConvertDirectionAngle(Entity.AzimuthAngleRadians);
                              Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
                              direction = direction.RotateBy(AzimuthAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                              Vector3d Vector = direction.MultiplyBy(Entity.Length);
                              Point3d NextPoint = Entity.StartPoint.Add(Vector);

                              if (NextEntity == null)
                              {
                                  al.Entities.AddFixedLine(StartPoint1, NextPoint);
                              }
                              else
                              {
                                  al.Entities.AddFixedLine(StartPoint1, NextEntity.StartPoint);
                              }
                          }
                          else if (Entity.Type == TopoAlignmentEntityType.ArcC)
                          {
                              bool IsClockwise = true;
                              if (Entity.StartRadius < 0)
                              {
                                  IsClockwise = false;
                              }

                              double Angle = ConvertAngle(Entity.AzimuthAngleRadians);
                              Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
                              direction = direction.RotateBy(Angle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                              Vector3d Vector = direction.MultiplyBy(Entity.StartRadius);
                              // The centre, and with it the final arc's computed end point, is
                              // built from the possibly moved start rather than from the input
                              // start.
                              Point3d CenterPoint = StartPoint1.Add(Vector);

                              double rotation = Entity.Length / Math.Abs(Entity.StartRadius);

                              bool IsLarge = false;
                              if (rotation > (Math.PI))
                              {
                                  IsLarge = true;
                              }

                              Point3d NextPoint = default;
                              if (NextEntity == null)
                              {
                                  NextPoint = GetEndPoint(StartPoint1, CenterPoint, Math.Abs(Entity.StartRadius), Entity.Length, IsClockwise);
                              }
                              else
                              {
                                  NextPoint = NextEntity.StartPoint;
                              }
                              int PreviousIndex = 0;
                              if (al.Entities.Count == 0)
                              {
                                  PreviousIndex = -1;
                              }
                              else
                              {
                                  PreviousIndex = al.Entities[al.Entities.Count - 1].EntityId;
                              }

                              // Both paths add a fixed curve from StartPoint1 to NextPoint with
                              // the unsigned radius, attached to PreviousIndex, which is -1 for
                              // the first placed entity.
                              if (al.Entities.Count == 0)
                              {
                                  al.Entities.AddFixedCurve(PreviousIndex, StartPoint1, NextPoint, Math.Abs(Entity.StartRadius), IsClockwise, IsLarge);
                              }
                              else
                              {
                                  al.Entities.AddFixedCurve(PreviousIndex, StartPoint1, NextPoint, Math.Abs(Entity.StartRadius), IsClockwise, IsLarge);
                              }
                          }
                          else if (Entity.Type == TopoAlignmentEntityType.TransitionCurveR)
                          {
                              double AzimuthAngle = ConvertDirectionAngle(Entity.AzimuthAngleRadians);
                              double StartRadius = Entity.StartRadius;
                              double EndRadius = Entity.EndRadius;
                              bool IsClockwise = true;
                              if (Entity.StartRadius < 0 || Entity.EndRadius < 0)
                              {
                                  IsClockwise = false;
                              }

                              // Unlike follow-tangent mode, no radius match with the previous
                              // entity is checked here. An inner spiral is fixed through a PI, and
                              // only the last one floats.
                              if (i == 0 || al.Entities.Count == 0)
                              {
                                  Entity.IsAlreadyAdded = false;
                              }
                              else
                              {
                                  {
                                      // A final spiral has no next entity for a PI, so it is only
                                      // added as a floating spiral; a failure there is reported
                                      // like any other entity's.
                                      if (i == WelmenoAlignment.Entities.Count - 1)
                                      {
                                          if (Math.Abs(StartRadius) <= 0.01)
                                          {
                                              StartRadius = double.PositiveInfinity;
                                          }
                                          if (Math.Abs(EndRadius) <= 0.01)
                                          {
                                              EndRadius = double.PositiveInfinity;
                                          }
                                          //Transition curve
                                          {
                                              al.Entities.AddFloatSpiral(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(EndRadius), Entity.Length, IsClockwise, SpiralType.Clothoid);
                                              Entity.IsAlreadyAdded = true;
                                              // continue skips the rest of this loop pass after
                                              // the spiral is added.
                                              continue;
                                          }
                                      }
                                      // The PI search starts from the possibly moved start along
                                      // this spiral's azimuth and from the next entity's start
                                      // along that entity's azimuth. NextEntity is non-null here
                                      // because the last index left through the continue above.
                                      double NextAngle = ConvertDirectionAngle(NextEntity.AzimuthAngleRadians);
                                      Point3d PIPoint = GetPIPoint(StartPoint1, AzimuthAngle, NextEntity.StartPoint, NextAngle, Entity.Length * 4);
                                      if (Math.Abs(StartRadius) <= 0.01)
                                      {
                                          StartRadius = double.PositiveInfinity;
                                      }
                                      if (Math.Abs(EndRadius) <= 0.01)
                                      {
                                          EndRadius = double.PositiveInfinity;
                                      }
                                      AlignmentSpiral spiral = null;
                                      // A non-origin PI fixes the spiral from StartPoint1 through
                                      // the PI. Point3d.Origin means no crossing within four
                                      // spiral lengths of both points, so the spiral is fixed from
                                      // the previous entity using radii and length only.
                                      if (!PIPoint.Equals(Point3d.Origin))
                                      {
                                          //Transition curve
                                          spiral = al.Entities.AddFixedSpiral(
                                              al.Entities[al.Entities.Count - 1].EntityId,
                                              StartPoint1,//Start point
                                              PIPoint, //PI Point
                                              Math.Abs(StartRadius),
                                              Math.Abs(EndRadius),
                                              Entity.Length, IsClockwise, SpiralType.Clothoid);
                                      }
                                      else
                                      {
                                          //Transition curve
                                          spiral = al.Entities.AddFixedSpiral(
                                              al.Entities[al.Entities.Count - 1].EntityId,
                                              Math.Abs(StartRadius),
                                              Math.Abs(EndRadius),
                                              Entity.Length, SpiralType.Clothoid);
                                      }
                                      // This is the same -1 check as in follow-tangent mode: a
                                      // floating spiral with the end radius and length is added on
                                      // the last placed entity.
                                      if (spiral.EntityType.ToString() == "-1")
                                      {
                                          spiral = al.Entities.AddFloatSpiral(
                                           al.Entities[al.Entities.Count - 1].EntityId,
                                           Math.Abs(EndRadius),
                                           Entity.Length, IsClockwise, SpiralType.Clothoid);
                                      }

                                      // Once marked as added, this spiral ends the leading run
                                      // that AddSpiralifFirst collects with TakeWhile.
                                      Entity.IsAlreadyAdded = true;
                                  }
                              }
                          }
                      }
                  }
                  catch
                  {
                      // The message names the entity's id, type and source line, and the loop
                      // moves on to the next entity. Entities already placed stay, so the next one
                      // attaches to whatever was placed last.
                      System.Windows.MessageBox.Show($"Unable to add an alignment entity:'{Entity.EntityID}' type: {Entity.Type.ToString()} Name: '{al.Name}' on Line: {Entity.LineNumber}");
                  }
              }
              // This runs after the loop because the leading spirals skipped there can only be
              // placed once later entities exist to work back from.
              AddSpiralifFirst(WelmenoAlignment, al);
          }
          catch
          {
              // Reached when a step outside the per-entity try throws, such as creating or opening
              // the alignment, or AddSpiralifFirst. Entity-level failures are caught inside the
              // loop and do not arrive here.
              System.Windows.MessageBox.Show($"Unable to build the alignment: '{WelmenoAlignment.Name}'");
          }
          // Folder placement runs even after a caught failure. The folder is the project name when
          // one is set, and otherwise the EmptyFolder resource text.
          if (WelmenoAlignment.ProjectInfo != null && !string.IsNullOrEmpty(WelmenoAlignment.ProjectInfo.Name))
          {
              FolderHelper.AddAlignmentToFolder(AlignmentID, WelmenoAlignment.ProjectInfo.Name, ta);
          }
          else
          {
              FolderHelper.AddAlignmentToFolder(AlignmentID, Welmeno.Model.Properties.Resources.EmptyFolder, ta);
          }
      }, false, false, false);
        // The source data is attached after the transaction ends. When the input was empty this is
        // never reached, because the method returned earlier; nor when no alignment was created.
        if (!AlignmentID.IsNull)
            WelmenoAlignmentExtendedDataProperties.ADD(AlignmentID, WelmenoAlignment);

        return AlignmentID;
    }

    /// <summary>
    /// Places the run of spirals at the start of the input that the main loop flagged as not added.
    /// TakeWhile stops at the first entity that is not such a spiral, and Reverse makes the loop go
    /// from the last spiral of that run back to the first. Each spiral is therefore added against
    /// the one added just before it. Example: for input S1, S2, L3 with S1 and S2 unplaced, S2 is
    /// added first and then S1.
    /// </summary>
    private static void AddSpiralifFirst(HorizontalAlignment WelmenoAlignment, Alignment alignment)
    {
        int PreviousEntityIndex = 0;
        bool IsFirstEntity = true;

        foreach (TopoAlignmentEntity item in WelmenoAlignment.Entities.TakeWhile(e => e.Type == TopoAlignmentEntityType.TransitionCurveR && !e.IsAlreadyAdded).Reverse())
        {
            if (item.Type == TopoAlignmentEntityType.TransitionCurveR && !item.IsAlreadyAdded)
            {
                // The radius rules match the main loop: a negative radius makes the spiral
                // counterclockwise, and a magnitude of 0.01 or less becomes +∞.
                bool IsClockwise = true;
                if (item.StartRadius < 0 || item.EndRadius < 0)
                {
                    IsClockwise = false;
                }
                double StartRadius = item.StartRadius;
                double EndRadius = item.EndRadius;
                if (Math.Abs(StartRadius) <= 0.01)
                {
                    StartRadius = double.PositiveInfinity;
                }
                if (Math.Abs(EndRadius) <= 0.01)
                {
                    EndRadius = double.PositiveInfinity;
                }

                //Adding first transition entity
                AlignmentSpiral spiral;
                // When nothing at all could be placed, a temporary line from (0,0,0) to the
                // spiral's start is added so that the fixed spiral has a previous entity. The
                // spiral is fixed onto it, and then the line is removed. The alignment's reference
                // point becomes the spiral's start, at station 0.
                if ((alignment.Entities.Count == 0) && IsFirstEntity)
                {
                    AlignmentLine Line = alignment.Entities.AddFixedLine(new Point3d(0, 0, 0), item.StartPoint);
                    spiral = alignment.Entities.AddFixedSpiral(alignment.Entities[alignment.Entities.Count - 1].EntityId, Math.Abs(StartRadius), Math.Abs(EndRadius), item.Length, SpiralType.Clothoid);
                    alignment.Entities.Remove(Line);
                    alignment.ReferencePoint = new Point2d(spiral.StartPoint.X, spiral.StartPoint.Y);
                    alignment.ReferencePointStation = 0;
                }
                else if (IsFirstEntity)
                {
                    // When other entities exist, the first spiral of the run floats with its start
                    // radius and length and passes entity id 1. Later ones pass the id of the
                    // spiral added just before them.
                    spiral = alignment.Entities.AddFloatSpiral(Math.Abs(StartRadius), item.Length, 1, IsClockwise, SpiralType.Clothoid);
                }
                else
                {
                    spiral = alignment.Entities.AddFloatSpiral(Math.Abs(StartRadius), item.Length, PreviousEntityIndex, IsClockwise, SpiralType.Clothoid);
                }
                // Each pass moves the reference point to the newest spiral's start, so after the
                // loop it sits at the start of the first input spiral.
                PreviousEntityIndex = spiral.EntityId;
                alignment.ReferencePoint = new(spiral.StartPoint.X, spiral.StartPoint.Y);
                IsFirstEntity = false;
            }
        }
    }

    /// <summary>
    /// Builds a rail alignment from a KilometerAlignment the same way as the HorizontalAlignment
    /// overload, with three differences. MilageJump entries are stepped over as neighbours and add
    /// no geometry, the reference station is set to the first entity's start station, and each jump
    /// becomes a station equation. The alignment goes into an underscore-prefixed folder and gets
    /// KilometerAlignmentExtendedData attached.
    /// </summary>
    public static ObjectId CreateCivilAlignmentNewMethod(KilometerAlignment WelmenoAlignment, ObjectId LayerID, string AlignmentStyle, string AlignmentLabelSetStyle, bool IsFollowTangent)
    {
        // An empty list returns ObjectId.Null. The early return also means that FirstOrDefault
        // further down finds an entity.
        ObjectId AlignmentID = default;
        if (WelmenoAlignment.Entities.Count == 0)
        {
            return AlignmentID;
        }
        AutoCAD.Extensions.DatabaseServices.TransactionHelper.Wrap(ta =>
      {
          try
          {
              var doc = CivilDocument.GetCivilDocument(Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase);
              ObjectId id_alignmentStyle = CivilHelper.GetAlignmentStyleId(ta, AlignmentStyle);
              ObjectId id_alignmentLabelStyle = CivilHelper.GetAlignmentlabelSetId(ta, AlignmentLabelSetStyle);

              string AlignmentName = GetNewName(WelmenoAlignment.Name);
              AlignmentID = Alignment.Create(doc, AlignmentName, ObjectId.Null, LayerID, id_alignmentStyle, id_alignmentLabelStyle, AlignmentType.Rail);
              Alignment al = (Alignment)ta.GetObject(AlignmentID, OpenMode.ForWrite);
              al.Description = WelmenoAlignment.Description;
              al.ImportLabelSet(AlignmentLabelSetStyle);

              for (int i = 0; i <= WelmenoAlignment.Entities.Count - 1; i++)
              {
                  TopoAlignmentEntity Entity = WelmenoAlignment.Entities[i];

                  try
                  {
                      // A MilageJump right before or after the current entity is stepped over, so
                      // PrevEntity and NextEntity name the geometric neighbours. Example: for a
                      // line, a jump and an arc at indices 0, 1 and 2, the line's NextEntity is
                      // the arc and the arc's PrevEntity is the line.
                      TopoAlignmentEntity PrevEntity = null;
                      if (i != 0)
                      {
                          PrevEntity = WelmenoAlignment.Entities[i - 1];
                          if (PrevEntity.Type == TopoAlignmentEntityType.MilageJump)
                          {
                              PrevEntity = WelmenoAlignment.Entities[i - 2];
                          }
                      }

                      TopoAlignmentEntity NextEntity = null;
                      if (i != WelmenoAlignment.Entities.Count - 1)
                      {
                          NextEntity = WelmenoAlignment.Entities[i + 1];
                          if (NextEntity.Type == TopoAlignmentEntityType.MilageJump)
                          {
                              NextEntity = WelmenoAlignment.Entities[i + 2];
                          }
                      }

                      // From here the placement logic for both modes matches the
                      // HorizontalAlignment overload. A MilageJump entity matches none of the type
                      // branches, so it adds nothing.
                      if (IsFollowTangent)
                      {
                          if (Entity.Type == TopoAlignmentEntityType.StraightLineD)
                          {
                              // The first placed line is fixed to the next geometric start, which
                              // may lie past a jump entry.
                              if (i == 0 || al.Entities.Count == 0)
                              {
                                  if (NextEntity != null)
                                  {
                                      al.Entities.AddFixedLine(Entity.StartPoint, NextEntity.StartPoint);
                                  }
                                  else
                                  {
                                      double AzimuthAngle = ConvertDirectionAngle(Entity.AzimuthAngleRadians);
                                      Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
                                      direction = direction.RotateBy(AzimuthAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                                      Vector3d Vector = direction.MultiplyBy(Entity.Length);
                                      Point3d NextPoint = Entity.StartPoint.Add(Vector);
                                      al.Entities.AddFixedLine(Entity.StartPoint, NextPoint);
                                  }
                              }
                              else
                              {
                                  // Later lines float on the last placed entity with only their
                                  // length.
                                  al.Entities.AddFloatingLine(al.Entities[al.Entities.Count - 1].EntityId, Entity.Length);
                              }
                          }
                          else if (Entity.Type == TopoAlignmentEntityType.ArcC)
                          {
                              bool IsClockwise = true;
                              if (Entity.StartRadius < 0)
                              {
                                  IsClockwise = false;
                              }

                              double Angle = ConvertAngle(Entity.AzimuthAngleRadians);
                              Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
                              direction = direction.RotateBy(Angle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                              Vector3d Vector = direction.MultiplyBy(Entity.StartRadius);
                              Point3d CenterPoint = Entity.StartPoint.Add(Vector);

                              // The central angle in radians sets the large-arc flag. Example:
                              // length 400 on radius 100 gives 4 rad, which is above π.
                              double rotation = Entity.Length / Math.Abs(Entity.StartRadius);

                              bool IsLarge = false;
                              if (rotation > (Math.PI))
                              {
                                  IsLarge = true;
                              }

                              Point3d NextPoint = default;
                              if (NextEntity == null)
                              {
                                  NextPoint = GetEndPoint(Entity.StartPoint, CenterPoint, Math.Abs(Entity.StartRadius), Entity.Length, IsClockwise);
                              }
                              else
                              {
                                  NextPoint = NextEntity.StartPoint;
                              }
                              int PreviousIndex = 0;
                              if (al.Entities.Count == 0)
                              {
                                  PreviousIndex = -1;
                              }
                              else
                              {
                                  PreviousIndex = al.Entities[al.Entities.Count - 1].EntityId;
                              }

                              if (i == 0 || al.Entities.Count == 0)
                              {
                                  al.Entities.AddFixedCurve(PreviousIndex, Entity.StartPoint, NextPoint, Math.Abs(Entity.StartRadius), IsClockwise, IsLarge);
                              }
                              else
                              {
                                  // A later arc floats on the last placed entity with its unsigned
                                  // radius and length.
                                  al.Entities.AddFloatingCurve(
                                      al.Entities[al.Entities.Count - 1].EntityId,
                                      Math.Abs(Entity.StartRadius), Entity.Length, CurveParamType.Radius, IsClockwise);
                              }
                          }
                          else if (Entity.Type == TopoAlignmentEntityType.TransitionCurveR)
                          {
                              double AzimuthAngle = ConvertDirectionAngle(Entity.AzimuthAngleRadians);
                              double StartRadius = Entity.StartRadius;
                              double EndRadius = Entity.EndRadius;
                              bool IsClockwise = true;
                              if (Entity.StartRadius < 0 || Entity.EndRadius < 0)
                              {
                                  IsClockwise = false;
                              }
                              if (Math.Abs(Entity.StartRadius) <= 0.01)
                              {
                                  StartRadius = double.PositiveInfinity;
                              }
                              if (Math.Abs(Entity.EndRadius) <= 0.01)
                              {
                                  EndRadius = double.PositiveInfinity;
                              }

                              // Leading spirals are only flagged here. AddSpiralifFirst places
                              // them after the loop.
                              if (i == 0 || al.Entities.Count == 0)
                              {
                                  Entity.IsAlreadyAdded = false;
                              }
                              else if (DoubleExtensions.Equals2DigitPrecision(Entity.StartRadius, PrevEntity.EndRadius) || i == WelmenoAlignment.Entities.Count - 1)
                              {
                                  // A radius match with the previous non-jump entity, or being the
                                  // last entity, makes the spiral float with its end radius and
                                  // length.
                                  al.Entities.AddFloatSpiral(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(EndRadius), Entity.Length, IsClockwise, SpiralType.Clothoid);
                                  Entity.IsAlreadyAdded = true;
                              }
                              else
                              {
                                  // The fixed spiral starts at the last placed end with Z set to
                                  // 0. Its PI comes from the tangent lines of this spiral and the
                                  // next geometric entity, searched four spiral lengths each way.
                                  AlignmentCurve PreviousEntity = (AlignmentCurve)al.Entities[al.Entities.Count - 1];
                                  Point3d PreviousPoint = new Point3d(PreviousEntity.EndPoint.X, PreviousEntity.EndPoint.Y, 0);
                                  double NextAngle = ConvertDirectionAngle(NextEntity.AzimuthAngleRadians);
                                  Point3d PIPoint = GetPIPoint(PreviousPoint, AzimuthAngle, NextEntity.StartPoint, NextAngle, Entity.Length * 4);
                                  AlignmentCurve spiral = null;

                                  // Point3d.Origin from GetPIPoint means no PI was found, so the
                                  // spiral is fixed from radii and length alone.
                                  if (!PIPoint.Equals(Point3d.Origin))
                                  {
                                      spiral = al.Entities.AddFixedSpiral(al.Entities[al.Entities.Count - 1].EntityId, PreviousPoint, PIPoint, Math.Abs(StartRadius), Math.Abs(EndRadius), Entity.Length, IsClockwise, SpiralType.Clothoid);
                                  }
                                  else
                                  {
                                      spiral = al.Entities.AddFixedSpiral(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(StartRadius), Math.Abs(EndRadius), Entity.Length, SpiralType.Clothoid);
                                  }
                                  // A result whose EntityType prints as -1 leads to a floating
                                  // spiral with the end radius and length on the last placed
                                  // entity.
                                  if (spiral.EntityType.ToString() == "-1")
                                  {
                                      spiral = al.Entities.AddFloatSpiral(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(EndRadius), Entity.Length, IsClockwise, SpiralType.Clothoid);
                                  }
                                  Entity.IsAlreadyAdded = true;
                              }
                          }
                      }
                      else
                      {
                          // In coordinate mode the start snaps to the last placed end when the gap
                          // exceeds 0.0001. The default (0,0,0) stands for "nothing placed yet".
                          Point3d PreviousPoint = default;
                          if (i != 0 && al.Entities.Count != 0)
                          {
                              AlignmentCurve PreviousEntity = (AlignmentCurve)al.Entities[al.Entities.Count - 1];
                              PreviousPoint = new Point3d(PreviousEntity.EndPoint.X, PreviousEntity.EndPoint.Y, 0);
                          }
                          Point3d StartPoint1 = Entity.StartPoint;

                          if (PreviousPoint != Point3d.Origin)
                          {
                              if (Entity.StartPoint.DistanceTo(PreviousPoint) > 0.0001)
                              {
                                  StartPoint1 = PreviousPoint;
                              }
                          }

                          if (Entity.Type == TopoAlignmentEntityType.StraightLineD)
                          {
                              double AzimuthAngle = ConvertDirectionAngle(Entity.AzimuthAngleRadians);
                              Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
                              direction = direction.RotateBy(AzimuthAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                              Vector3d Vector = direction.MultiplyBy(Entity.Length);
                              // The projected end, used only for the last line, is laid off from
                              // the input start, not from StartPoint1.
                              Point3d NextPoint = Entity.StartPoint.Add(Vector);
                              if (NextEntity == null)
                              {
                                  al.Entities.AddFixedLine(StartPoint1, NextPoint);
                              }
                              else
                              {
                                  al.Entities.AddFixedLine(StartPoint1, NextEntity.StartPoint);
                              }
                          }
                          else if (Entity.Type == TopoAlignmentEntityType.ArcC)
                          {
                              bool IsClockwise = true;
                              if (Entity.StartRadius < 0)
                              {
                                  IsClockwise = false;
                              }

                              double Angle = ConvertAngle(Entity.AzimuthAngleRadians);
                              Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
                              direction = direction.RotateBy(Angle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                              Vector3d Vector = direction.MultiplyBy(Entity.StartRadius);
                              // The centre comes from the possibly moved start, with the signed
                              // radius along the converted azimuth.
                              Point3d CenterPoint = StartPoint1.Add(Vector);

                              double rotation = Entity.Length / Math.Abs(Entity.StartRadius);

                              bool IsLarge = false;
                              if (rotation > (Math.PI))
                              {
                                  IsLarge = true;
                              }

                              Point3d NextPoint = default;
                              if (NextEntity == null)
                              {
                                  NextPoint = GetEndPoint(StartPoint1, CenterPoint, Math.Abs(Entity.StartRadius), Entity.Length, IsClockwise);
                              }
                              else
                              {
                                  NextPoint = NextEntity.StartPoint;
                              }
                              int PreviousIndex = 0;
                              if (al.Entities.Count == 0)
                              {
                                  PreviousIndex = -1;
                              }
                              else
                              {
                                  PreviousIndex = al.Entities[al.Entities.Count - 1].EntityId;
                              }

                              // Every arc here is a fixed curve attached to PreviousIndex, which
                              // is -1 when nothing has been placed yet.
                              if (al.Entities.Count == 0)
                              {
                                  al.Entities.AddFixedCurve(PreviousIndex, StartPoint1, NextPoint, Math.Abs(Entity.StartRadius), IsClockwise, IsLarge);
                              }
                              else
                              {
                                  al.Entities.AddFixedCurve(PreviousIndex, StartPoint1, NextPoint, Math.Abs(Entity.StartRadius), IsClockwise, IsLarge);
                              }
                          }
                          else if (Entity.Type == TopoAlignmentEntityType.TransitionCurveR)
                          {
                              double AzimuthAngle = ConvertDirectionAngle(Entity.AzimuthAngleRadians);
                              double StartRadius = Entity.StartRadius;
                              double EndRadius = Entity.EndRadius;
                              bool IsClockwise = true;
                              if (Entity.StartRadius < 0 || Entity.EndRadius < 0)
                              {
                                  IsClockwise = false;
                              }

                              // Leading spirals are left for AddSpiralifFirst. Inner spirals are
                              // fixed through a PI, and the last one floats.
                              if (i == 0 || al.Entities.Count == 0)
                              {
                                  Entity.IsAlreadyAdded = false;
                              }
                              else
                              {
                                  {
                                      // The last spiral floats, and continue goes straight to the
                                      // next index, which ends the loop.
                                      if (i == WelmenoAlignment.Entities.Count - 1)
                                      {
                                          if (Math.Abs(StartRadius) <= 0.01)
                                          {
                                              StartRadius = double.PositiveInfinity;
                                          }
                                          if (Math.Abs(EndRadius) <= 0.01)
                                          {
                                              EndRadius = double.PositiveInfinity;
                                          }
                                          //Transition curve
                                          {
                                              al.Entities.AddFloatSpiral(al.Entities[al.Entities.Count - 1].EntityId, Math.Abs(EndRadius), Entity.Length, IsClockwise, SpiralType.Clothoid);
                                              Entity.IsAlreadyAdded = true;
                                              continue;
                                          }
                                      }
                                      // NextEntity is non-null here because the last index was
                                      // handled above, and any jump entry has been stepped over.
                                      double NextAngle = ConvertDirectionAngle(NextEntity.AzimuthAngleRadians);
                                      Point3d PIPoint = GetPIPoint(StartPoint1, AzimuthAngle, NextEntity.StartPoint, NextAngle, Entity.Length * 4);
                                      if (Math.Abs(StartRadius) <= 0.01)
                                      {
                                          StartRadius = double.PositiveInfinity;
                                      }
                                      if (Math.Abs(EndRadius) <= 0.01)
                                      {
                                          EndRadius = double.PositiveInfinity;
                                      }
                                      AlignmentSpiral spiral = null;
                                      // A non-origin PI fixes the spiral from StartPoint1 through
                                      // the PI. Otherwise radii and length alone are used.
                                      if (!PIPoint.Equals(Point3d.Origin))
                                      {
                                          //Transition curve
                                          spiral = al.Entities.AddFixedSpiral(
                                              al.Entities[al.Entities.Count - 1].EntityId,
                                              StartPoint1,//Start point
                                              PIPoint,//PI Point
                                              Math.Abs(StartRadius),
                                              Math.Abs(EndRadius),
                                              Entity.Length, IsClockwise, SpiralType.Clothoid);
                                      }
                                      else
                                      {
                                          spiral = al.Entities.AddFixedSpiral(
                                              al.Entities[al.Entities.Count - 1].EntityId,
                                              Math.Abs(StartRadius),
                                              Math.Abs(EndRadius),
                                              Entity.Length, SpiralType.Clothoid);
                                      }
                                      // A spiral whose EntityType prints as -1 leads to a floating
                                      // spiral with the end radius and length.
                                      if (spiral.EntityType.ToString() == "-1")
                                      {
                                          spiral = al.Entities.AddFloatSpiral(
                                           al.Entities[al.Entities.Count - 1].EntityId,
                                           Math.Abs(EndRadius),
                                           Entity.Length, IsClockwise, SpiralType.Clothoid);
                                      }
                                      Entity.IsAlreadyAdded = true;
                                  }
                              }
                          }
                      }
                  }
                  catch
                  {
                      // One failed entity is reported with its id, type and source line, and the
                      // loop goes on with the next.
                      System.Windows.MessageBox.Show($"Unable to add an alignment entity:'{Entity.EntityID}' type: {Entity.Type.ToString()} Name: '{al.Name}' on Line: {Entity.LineNumber}");
                  }
              }
              // Leading spirals are placed before the reference station is set, because
              // AddSpiralifFirst moves the reference point to the first spiral's start.
              AddSpiralifFirst(WelmenoAlignment, al);
              // The first input entity's StartStation is applied to the reference point as it
              // stands after any leading spirals were placed. If that first entry is a MilageJump,
              // its StartStation is used as it is.
              al.ReferencePointStation = WelmenoAlignment.Entities.FirstOrDefault().StartStation;
              // Station equations are added last, after the reference station is in place.
              AddChainageEquations(WelmenoAlignment, al);
          }
          catch
          {
              System.Windows.MessageBox.Show($"Unable to build the kilometer alignment: '{WelmenoAlignment.Name}'");
          }
          // The folder name is an underscore followed by the alignment's description, or by the
          // KilometerAlignment resource text when the description is empty.
          if (!string.IsNullOrEmpty(WelmenoAlignment.Description))
          {
              FolderHelper.AddAlignmentToFolder(AlignmentID, "_" + WelmenoAlignment.Description, ta);
          }
          else
          {
              FolderHelper.AddAlignmentToFolder(AlignmentID, "_" + Welmeno.Model.Properties.Resources.KilometerAlignment, ta);
          }
      }, false, false, false);
        if (!AlignmentID.IsNull)
            KilometerAlignmentExtendedData.ADD(AlignmentID, WelmenoAlignment);

        return AlignmentID;
    }

    /// <summary>
    /// This is the kilometer variant of the leading-spiral pass. Unlike the HorizontalAlignment
    /// version it has no temporary-line case, so the first spiral of the run floats with entity id
    /// 1 whether or not anything was placed.
    /// </summary>
    private static void AddSpiralifFirst(KilometerAlignment WelmenoAlignment, Alignment alignment)
    {
        int PreviousEntityIndex = 0;
        bool IsFirstEntity = true;

        foreach (TopoAlignmentEntity item in WelmenoAlignment.Entities.TakeWhile(e => e.Type == TopoAlignmentEntityType.TransitionCurveR && !e.IsAlreadyAdded).Reverse())
        {
            if (item.Type == TopoAlignmentEntityType.TransitionCurveR && !item.IsAlreadyAdded)
            {
                bool IsClockwise = true;
                if (item.StartRadius < 0 || item.EndRadius < 0)
                {
                    IsClockwise = false;
                }
                double StartRadius = item.StartRadius;
                double EndRadius = item.EndRadius;
                if (Math.Abs(StartRadius) <= 0.01)
                {
                    StartRadius = double.PositiveInfinity;
                }
                if (Math.Abs(EndRadius) <= 0.01)
                {
                    EndRadius = double.PositiveInfinity;
                }

                //Adding first transition entity
                AlignmentSpiral spiral;
                if (IsFirstEntity)
                {
                    spiral = alignment.Entities.AddFloatSpiral(Math.Abs(StartRadius), item.Length, 1, IsClockwise, SpiralType.Clothoid);
                }
                else
                {
                    spiral = alignment.Entities.AddFloatSpiral(Math.Abs(StartRadius), item.Length, PreviousEntityIndex, IsClockwise, SpiralType.Clothoid);
                }
                PreviousEntityIndex = spiral.EntityId;
                // The reference point follows the newest spiral's start. After the loop it is the
                // start of the first input spiral.
                alignment.ReferencePoint = new(spiral.StartPoint.X, spiral.StartPoint.Y);
                IsFirstEntity = false;
            }
        }
    }

    /// <summary>
    /// Turns each MilageJump entry, in input order, into an increasing station equation, with
    /// Incoming as the first value and Outgoing as the second. Example: Incoming 12500 and Outgoing
    /// 12480 mean that stationing past 12500 continues upward from 12480.
    /// </summary>
    private static void AddChainageEquations(KilometerAlignment WelmenoAlignment, Alignment alignment)
    {
        var equations = WelmenoAlignment.Entities.Where(e => e.Type == TopoAlignmentEntityType.MilageJump).ToList();
        foreach (var item in equations)
        {
            var jump = item.MilageJump;
            alignment.StationEquations.Add(jump.Incoming, jump.Outgoing, StationEquationType.Increasing);
        }
    }

    /// <summary>
    /// Generate new name if it is existing one
    /// </summary>
    /// <param name="OldName"></param>
    /// <returns></returns>
    private static string GetNewName(string OldName)
    {
        // A null or empty name falls back to the base name Alignment. Otherwise special characters
        // are stripped first, and GetNextUniqueName returns a name not yet used in the drawing.
        if (string.IsNullOrEmpty(OldName))
        {
            OldName = "Alignment";
            return Alignment.GetNextUniqueName(OldName);
        }
        return Alignment.GetNextUniqueName(FolderHelper.RemoveSpecialCharacters(OldName));
    }
    /// <summary>
    /// This function returns the new Direction Angle of the Welmeno SII file Azimuth angles in radians .Reference : https://en.wikipedia.org/wiki/Azimuth
    /// </summary>
    private static double ConvertDirectionAngle(double radians)
    {
        // The factor is degrees per radian (180/π). The mapping turns an azimuth that grows
        // clockwise from north (+Y) into an angle that grows counterclockwise from the X axis, as
        // RotateBy expects. Degrees up to 90 map to 90 minus the value, and larger ones to 450
        // minus it, which keeps the result within 0 to 360. Examples: 30° gives 60°, 90° gives 0°,
        // 180° gives 270°, and 300° gives 150°.
        double degree = 57.29577951308232 * radians;
        double NewAngle = double.NaN;
        if (degree <= 90d)
        {
            NewAngle = 90d - degree;
        }
        else
        {
            NewAngle = 450d - degree;
        }
        NewAngle = ConvertDegreesToRadians(NewAngle);
        return NewAngle;
    }

    private static double ConvertAngle(double radians)
    {
        // Returns 360° minus the input, converted back to radians. The arc code uses it to point
        // from the start toward the centre. Example: 0.5236 rad (30°) gives 330°, about 5.7596
        // rad.
        double degree = 57.29577951308232 * radians;
        return ConvertDegreesToRadians(360d - degree);
    }

    private static double ConvertDegreesToRadians(double degrees)
    {
        // Example: 90 degrees gives π/2, about 1.5708.
        return (Math.PI / 180) * degrees;
    }

    /// <summary>
    /// Derives x,yand z coordinates of end Point . Define the start point and arc centre.Get the angle between them in radians using the Atan2 function.
    /// Add/subtract the rotation in radians .Define the new end point using simple trigonometry.Repeat for z if needed.
    /// To convert the rotation angle from degrees to radians, multiply by Pi/180.
    /// </summary>
    /// <param name="StartPoint"></param>
    /// <param name="CentrePoint"></param>
    /// <param name="radius"></param>
    /// <param name="Length"></param>
    /// <param name="IsclockWise"></param>
    /// <returns></returns>
    public static Point3d GetEndPoint(Point3d StartPoint, Point3d CentrePoint, double radius, double Length, bool IsclockWise)
    {
        // Example: centre (0,0), start (10,0), radius 10 and length 15.708 (a quarter circle) give
        // a start angle of 0. Clockwise subtracts π/2 and gives (0,-10), and counterclockwise adds
        // it and gives (0,10). Z is ignored and the result has Z 0.
        var startAngle = Math.Atan2(StartPoint.Y - CentrePoint.Y, StartPoint.X - CentrePoint.X);
        if (IsclockWise)
        {
            startAngle = startAngle - (Length / radius);
        }
        else
        {
            startAngle = startAngle + (Length / radius);
        }
        double x = CentrePoint.X + (radius * Math.Cos(startAngle));//finding the end point of the slice
        double y = CentrePoint.Y + (radius * Math.Sin(startAngle));
        return new(x, y, 0);
    }

    /// <summary>
    /// This funstion return wether <see cref="HorizontalAlignment"/> supported or not
    /// </summary>
    public static bool IsAllowedAlignment(ObjectId ID, Transaction ta)
    {
        // IsAllowed starts true and is cleared by each spiral whose definition is not a clothoid.
        // The ids of such spirals are appended to a single message that is shown once after both
        // scans.
        bool IsAllowed = true;
        try
        {
            var al = (ta.GetObject(ID, OpenMode.ForRead) as Alignment);
            string EntityNames = $"Alignment : {al.Name} includes the entities that are not supported by the Welmeno ";
            foreach (AlignmentEntity item in al.Entities)
            {
                if (item.EntityType == AlignmentEntityType.Spiral)
                {
                    if (((AlignmentSpiral)item).SpiralDefinition != SpiralType.Clothoid)
                    {
                        EntityNames += item.EntityId.ToString() + ", ";
                        IsAllowed = false;
                    }
                }
            }
            // Sub-entities are scanned as well, because spirals inside groups such as
            // spiral-curve-spiral do not show up as top-level entities of type Spiral. They are
            // named by CurveGroupIndex.
            foreach (AlignmentSubEntity item in al.GetSubEntities().ToList())
            {
                if (item.SubEntityType == AlignmentSubEntityType.Spiral)
                {
                    if (((AlignmentSubEntitySpiral)item).SpiralDefinition != SpiralType.Clothoid)
                    {
                        EntityNames += item.CurveGroupIndex.ToString() + ", ";
                        IsAllowed = false;
                    }
                }
            }
            if (!IsAllowed)
            {
                System.Windows.MessageBox.Show(EntityNames, "Not Supported Entities", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        catch { }
        // An exception during the read or either scan is swallowed by the empty catch, and the
        // flag is returned as far as the scan had set it.
        return IsAllowed;
    }

    /// <summary>
    /// Sort the Entities
    /// </summary>
    public static
        List<AlignmentCurve> SortEntities(AlignmentEntityCollection collection)
    {
        List<AlignmentCurve> Entity = new();
        List<AlignmentCurve> SortedEntity = new();
        // Only lines, arcs and spirals are AlignmentCurves; groups such as spiral-curve-spiral are
        // read through their sub-entities. If sorting by start station throws, the unsorted list is
        // returned.
        foreach (AlignmentCurve item in collection.OfType<AlignmentCurve>())
        {
            Entity.Add(item);
        }
        try
        {
            // OrderBy is stable, so entities with equal StartStation keep their collection order.
            Entity = Entity.OrderBy(AlignmentCurve => AlignmentCurve.StartStation).ToList();
        }
        catch
        {
            return Entity;
        }
        return Entity;
    }

    /// <summary>
    /// Retreieve Point3d using 2 Entities .
    /// </summary>
    /// <param name="E1"></param>
    /// <param name="E2"></param>
    /// <param name="PointToCompare">The POint For IsCloseTo = True - a Point closest to the passed Point/ IsCloseTo = False Point farthest to PassedPoint </param>
    /// <param name="IsCloseTo"></param>
    public static Point3d GetIntersectionPoint(Entity E1, Entity E2, Point3d PointToCompare, bool IsCloseTo = true)
    {
        // Collects the points where the two entities actually cross. It returns the crossing
        // nearest PointToCompare, or the farthest one when IsCloseTo is false, and on a tie the
        // first matching point. With no crossing, Min or Max throws on the empty list and the
        // catch returns Point3d.Origin, which callers read as no result.
        try
        {
            double Distance = default;
            Point3dCollection Points = new();
            E1.IntersectWith(E2, Intersect.OnBothOperands, Points, IntPtr.Zero, IntPtr.Zero);
            List<Point3d> pts = [];
            foreach (Point3d P in Points)
            {
                pts.Add(P);
            }
            if (IsCloseTo)
            {
                Distance = pts.Select(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z))).Min();
            }
            else if (!IsCloseTo)
            {
                Distance = pts.Select(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z))).Max();
            }
            return pts.Where(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z)) == Distance).FirstOrDefault();
        }
        catch
        {
            return Point3d.Origin;
        }
    }

    /// <summary>
    /// Uses the same selection as GetIntersectionPoint, but Intersect.ExtendBoth also counts
    /// crossings on the extensions of both entities. Example: two short segments that would meet
    /// beyond their ends still give a point.
    /// </summary>
    public static Point3d GetIntersectionPointExtended(Entity E1, Entity E2, Point3d PointToCompare, bool IsCloseTo = true)
    {
        try
        {
            double Distance = default;
            Point3dCollection Points = new();
            E1.IntersectWith(E2, Intersect.ExtendBoth, Points, IntPtr.Zero, IntPtr.Zero);
            List<Point3d> pts = [];
            foreach (Point3d P in Points)
            {
                pts.Add(P);
            }
            if (IsCloseTo)
            {
                Distance = pts.Select(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z))).Min();
            }
            else if (!IsCloseTo)
            {
                Distance = pts.Select(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z))).Max();
            }
            return pts.Where(i => i.DistanceTo(new Point3d(PointToCompare.X, PointToCompare.Y, PointToCompare.Z)) == Distance).FirstOrDefault();
        }
        catch
        {
            return Point3d.Origin;
        }
    }

    /// <summary>
    /// Returns the first intersection of the extended entities in the order IntersectWith reports
    /// them, with no ranking by distance. When there is none, indexing Points throws and
    /// Point3d.Origin comes back.
    /// </summary>
    public static Point3d GetIntersectionPointExtended(Entity E1, Entity E2)
    {
        try
        {
            Point3dCollection Points = new();
            E1.IntersectWith(E2, Intersect.ExtendBoth, Points, IntPtr.Zero, IntPtr.Zero);
            return Points[0];
        }
        catch
        {
            return Point3d.Origin;
        }
    }

    /// <summary>
    /// Compute the PI Point of a vertex
    /// </summary>
    /// <param name="StartPoint"></param>
    /// <param name="StartAngle"></param>
    /// <param name="EndPoint"></param>
    /// <param name="EndAngle"></param>
    /// <param name="ApproximateLength"></param>
    public static Point3d GetPIPoint(Point3d StartPoint, double StartAngle, Point3d EndPoint, double EndAngle, double ApproximateLength)
    {
        // Builds two search lines, one through StartPoint along StartAngle and one through
        // EndPoint along EndAngle, each reaching ApproximateLength both ways. The PI is their
        // crossing nearest StartPoint. Example: StartPoint (0,0) at angle 0, EndPoint (100,50) at
        // angle π/2 and length 240 give the lines y=0 and x=100, which cross at (100,0).
        Vector3d direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
        direction = direction.RotateBy(StartAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
        Vector3d Vector1 = direction.MultiplyBy(ApproximateLength);

        direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
        direction = direction.RotateBy(StartAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
        Vector3d Vector2 = direction.MultiplyBy(-ApproximateLength);

        // Point1 and Point2 are the ends of a temporary Line that is never added to the database.
        // Its using declaration disposes it when the method returns.
        Point3d Point1 = StartPoint.Add(Vector1);

        Point3d Point2 = StartPoint.Add(Vector2);

        //create the line
        using Line l1 = new(Point1, Point2);

        //calculate the northing and easting
        direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
        direction = direction.RotateBy(EndAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
        Vector3d Vector3 = direction.MultiplyBy(ApproximateLength);

        direction = Autodesk.AutoCAD.Geometry.Vector3d.XAxis;
        direction = direction.RotateBy(EndAngle, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
        Vector3d Vector4 = direction.MultiplyBy(-ApproximateLength);

        Point3d Point3 = EndPoint.Add(Vector3);

        Point3d Point4 = EndPoint.Add(Vector4);

        using Line l2 = new(Point3, Point4);
        // GetIntersectionPoint counts only crossings that lie within both segments. Parallel
        // tangents, or a PI farther than ApproximateLength from either point, therefore give
        // Point3d.Origin, which the spiral code treats as no PI.
        return GetIntersectionPoint(l2, l1, StartPoint);
    }
}
