/*
 * Builds a Civil 3D layout profile from an imported vertical alignment, and checks and orders the
 * entities of existing profiles. CreateProfile first places a PVI at each end of the vertical
 * alignment and one at each arc's PI. It then adds a circular curve at every PI, working down a
 * chain of fallbacks when a step throws. Without arcs, it places a PVI at every straight line's
 * endpoints. It also changes the caller's vertical alignment entities while it works, because it
 * recalculates their PIs. IsAllowedProfile reports parabolic entities to the user, and
 * SortEntities returns entities ordered by start station.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Welmeno.Model.Common;
using System.Windows;
using Autodesk.Civil;
 namespace Welmeno.Model.Common
{
    /// <summary>
    /// Holds only static methods and no state.
    /// </summary>
    public class CivilProfile
    {
        /// <summary>
        /// Creates "&lt;alignment&gt;-profile" on the alignment's layer and adds PVIs and circular
        /// curves to it. Nothing happens for an empty entity list or a null alignment id. Errors
        /// end the method silently; a message appears only when the first PVI or the last curve
        /// fallback fails.
        /// </summary>
        public static void CreateProfile(ObjectId _AlignmentID , WelmeNoObject welmeNoObject)
        {
            // Nothing is created when there are no entities, so firstEntity and lastEntity below
            // are never null.
            if(welmeNoObject.VerticalAlignment.Entities.Count == 0 || _AlignmentID.IsNull)
            {
                return;
            }
            // All work runs inside the lambda given to TransactionHelper.Wrap; the catch at its
            // end swallows any error, so CreateProfile itself does not throw for failures inside
            // it.
            TransactionHelper.Wrap(ta =>
            {
                BlockTable blockTable = ta.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = ta.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                try
                {
                    // fetch the Alignment
                    Alignment alignment = (Alignment)ta.GetObject(_AlignmentID, OpenMode.ForRead);
                    CivilDocument civDocument = CivilDocument.GetCivilDocument(HostApplicationServices.WorkingDatabase);
                    // create a new profile
                    ObjectId profileID;
                    // An alignment named "A1" gets a profile named "A1-profile" on the alignment's
                    // own layer, with the style from welmeNoObject and the label set name from
                    // CivilHelper.
                    profileID = Profile.CreateByLayout(alignment.Name + "-profile", civDocument, alignment.Name, alignment.Layer, welmeNoObject.ProfileStyle, CivilHelper.GetProfilelabelSetName(ta) );
                    Profile newProfile = (Profile)ta.GetObject(profileID, OpenMode.ForWrite);
                    newProfile.UpgradeOpen();
                    // This fills PIPOINT on the entities, which the arc loops below read, so it
                    // must run before them.
                    welmeNoObject.VerticalAlignment.CalculatePIPoints();
                    // Get first and last entities
                    var firstEntity = welmeNoObject.VerticalAlignment.Entities.FirstOrDefault();
                    var lastEntity = welmeNoObject.VerticalAlignment.Entities.LastOrDefault();
                    // The query is deferred and is only enumerated if there are no arcs.
                    var straightLinesList = welmeNoObject.VerticalAlignment.Entities.Where(e => e.Type == VerticalAlignmentEntityType.StraightLined);
                    
                    
                    //Add the First and the last PIs

                    try
                    {
                        try
                        {
                            // The PVI's X is used as the station and Y as the elevation. A failure
                            // here shows a message but does not stop the end PVI from being tried.
                            newProfile.PVIs.AddPVI(firstEntity.StartPoint.X, firstEntity.StartPoint.Y);
                        }
                        catch
                        {
                            System.Windows.MessageBox.Show($"Unable To add the first PVI of the profile of an alignment: '{alignment.Name}'", "Profile Entity", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // The end PVI is clamped to the alignment's end. For example, a last
                        // entity ending at station 1250.0 on an alignment ending at 1200.0 gets
                        // its end PVI at 1200.0, with the entity's end elevation.
                        double _endstation = lastEntity.EndPoint.X ;
                        if (lastEntity.EndPoint.X > alignment.EndingStation)
                        {
                           
                            if (lastEntity.Type == VerticalAlignmentEntityType.Arcc)
                            {
                                  // For an arc, the PI is recalculated against the alignment's end
                                  // station before EndPoint.Y is read below.
                                  lastEntity.CalculatePIThroughTheComplexMethod(alignment.EndingStation);

                            }
                            _endstation = alignment.EndingStation;
                               
                            
                        }
                        // A failure here, or at any step above other than the first AddPVI, is
                        // swallowed by the catch that follows.
                        newProfile.PVIs.AddPVI(_endstation, lastEntity.EndPoint.Y);
                    }
                    catch { }
                    // Add Circular Curves PIs
                    var circularCurveList = welmeNoObject.VerticalAlignment.Entities.Where(e => e.Type == VerticalAlignmentEntityType.Arcc);
                    var lastItem = welmeNoObject.VerticalAlignment.Entities.LastOrDefault();
                    // This first pass only places PI PVIs, so every PI is in place before the
                    // second pass looks them up to attach curves.
                    foreach (VerticalAlignmentEntity TopoEntity in circularCurveList)
                    {
                        try
                        {
                            newProfile.PVIs.AddPVI(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);
                        }
                        catch
                        {
                            // try one more time!
                            try
                            {
                                // The second try uses a PI recalculated on the entity, which also
                                // changes the PIPOINT that the curve loop later looks up.
                                TopoEntity.CalculatePIThroughTheComplexMethod();
                                newProfile.PVIs.AddPVI(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y );
                            }
                            catch
                            {

                            }

                            
                        }

                    }
                    // When the vertical alignment ends in an arc, its unclamped end point is also
                    // tried as a PVI; any failure is ignored.
                    if (lastEntity.Type == VerticalAlignmentEntityType.Arcc)
                    {
                        try
                        {
                            newProfile.PVIs.AddPVI(lastEntity.EndPoint.X, lastEntity.EndPoint.Y);
                        }
                        catch { }
                    }
                    // Add circular curves at their PIs
                    foreach (VerticalAlignmentEntity TopoEntity in circularCurveList)
                    {
                        try
                        {
                            // The curve needs the PVI at this arc's PI; GetPVIAt finds it by the
                            // same station and elevation it was added with.
                            ProfilePVI pvi2 = newProfile.PVIs.GetPVIAt(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);
                            // Only the magnitude of Radius is passed.
                            newProfile.Entities.AddFreeCircularCurveByPVIAndRadius(pvi2, Math.Abs(TopoEntity.Radius));
                        }
                        catch 
                        {
                            // Each fallback runs only if the one before it threw. The order is:
                            // add the start and end PVIs, then retry the curve; remove the PI and
                            // add it with AddPVIArc; do the same with coordinates rounded to 5
                            // decimals; rebuild the PVIs from a recalculated PI; and last, restore
                            // the PVIs and tell the user.
                            try
                            {
                                // Iteration 1: 1st attempt To correct resolving
                                // add  incoming and outcoming tangents first and then the curve at the pi
                                try
                                {
                                    // Each AddPVI sits in its own try, so a failure on one
                                    // endpoint still lets the other and the curve be tried.
                                    newProfile.PVIs.AddPVI(TopoEntity.StartPoint.X, TopoEntity.StartPoint.Y);
                                }
                                catch { }
                                try
                                {
                                    newProfile.PVIs.AddPVI(TopoEntity.EndPoint.X, TopoEntity.EndPoint.Y);
                                }
                                catch { }
                                ProfilePVI pvi = newProfile.PVIs.GetPVIAt(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);
                                newProfile.Entities.AddFreeCircularCurveByPVIAndRadius(pvi, Math.Abs(TopoEntity.Radius));
                            }
                            catch
                            {
                                try
                                {
                                    // Iteration 2:
                                    // remove the pi and add it again as an arc with radius
                                    try
                                    {
                                        // The PI PVI is removed first so AddPVIArc can place it
                                        // again, this time together with its curve.
                                        newProfile.PVIs.RemoveAt(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);
                                    }
                                    catch { }
                                    newProfile.PVIs.AddPVIArc(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y ,Math.Abs(TopoEntity.Radius));
                                }
                                catch 
                                {
                                    try
                                    {
                                        // format it just to make sure that we are sending correct information
                                        try
                                        {
                                            newProfile.PVIs.RemoveAt(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);
                                        }
                                        catch { }
                                        // Rounding to 5 decimals turns a PI station of
                                        // 1234.5678912 into 1234.56789.
                                        newProfile.PVIs.AddPVIArc(Math.Round(TopoEntity.PIPOINT.X,5),Math.Round(TopoEntity.PIPOINT.Y,5),Math.Abs(TopoEntity.Radius));
                                    }
                                    catch 
                                    {
                                        try
                                        {
                                            // Iteration 3:
                                            // recalculate the pi from the circular curve ending at the start station

                                            ProfileEntity prevST = newProfile.Entities.Where(e => DoubleExtensions.Equals3DigitPrecision(e.EndStation, TopoEntity.StartPoint.X) && e.EntityType == ProfileEntityType.Circular).FirstOrDefault();

                                            // prevST, found above, is a circular profile entity
                                            // whose end station matches this arc's start under
                                            // Equals3DigitPrecision. It is read before the PVIs
                                            // around this arc are removed.
                                            try
                                            {
                                                newProfile.PVIs.RemoveAt(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);
                                            }
                                            catch
                                            {

                                            }
                                            try

                                            {
                                                // The arc's start, end and PI PVIs are all removed,
                                                // so they can be re-added from freshly computed
                                                // positions.
                                                newProfile.PVIs.RemoveAt(TopoEntity.StartPoint.X, TopoEntity.StartPoint.Y);
                                            }
                                            catch { }
                                            try

                                            {

                                                newProfile.PVIs.RemoveAt(TopoEntity.EndPoint.X, TopoEntity.EndPoint.Y);
                                            }
                                            catch { }

                                            // When a circular entity ends where this arc starts,
                                            // the PI is recomputed from that entity's end station
                                            // and elevation; otherwise the entity's default
                                            // calculation is used.
                                            if (prevST is not null)
                                            {
                                                TopoEntity.CalculatePIThroughTheComplexMethod(new Point2d(prevST.EndStation, prevST.EndElevation));
                                            }
                                            else
                                            {
                                                TopoEntity.CalculatePIThroughTheComplexMethod();
                                            }

                                            try
                                            {
                                                // The PVIs are re-added in the order start, end, PI,
                                                // each failing alone.
                                                newProfile.PVIs.AddPVI(TopoEntity.StartPoint.X, TopoEntity.StartPoint.Y);
                                            }
                                            catch { }
                                            try
                                            {
                                                newProfile.PVIs.AddPVI(TopoEntity.EndPoint.X, TopoEntity.EndPoint.Y);
                                            }
                                            catch { }
                                            try
                                            {
                                                newProfile.PVIs.AddPVI(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);

                                            }
                                            catch { }

                                            // If no PVI is found at the PI, the failure falls
                                            // through to the last-resort catch below.
                                            ProfilePVI pvi = newProfile.PVIs.GetPVIAt(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);
                                            try
                                            {
                                                newProfile.Entities.AddFreeCircularCurveByPVIAndRadius(pvi, Math.Abs(TopoEntity.Radius));
                                            }
                                            catch
                                            {

                                                // When a curve cannot be added by radius, the arc's
                                                // length is tried instead, again taking only the
                                                // magnitude.
                                                newProfile.Entities.AddFreeCircularCurveByPVIAndLength(pvi, Math.Abs(TopoEntity.ArcLength));
                                            }
                                         
                                        }
                                        catch
                                        {
                                            // Last resort: the arc's start, end and PI are put
                                            // back as plain PVIs, so the profile keeps their
                                            // points without a curve.
                                            try
                                            {
                                               
                                                newProfile.PVIs.AddPVI(TopoEntity.StartPoint.X, TopoEntity.StartPoint.Y);
                                            }
                                            catch { }
                                            try
                                            {

                                                newProfile.PVIs.AddPVI(TopoEntity.EndPoint.X, TopoEntity.EndPoint.Y);
                                            }
                                            catch { }
                                            try
                                            {
                                                newProfile.PVIs.AddPVI(TopoEntity.PIPOINT.X, TopoEntity.PIPOINT.Y);
                                            }
                                            catch { }
                                            // The message names the entity id and its line number
                                            // in the xtr file, so the user can find the arc that
                                            // failed.
                                            System.Windows.MessageBox.Show($"Unable To add a profile entity: '{TopoEntity.EntityID}' of an alignment: '{alignment.Name}' on line: {TopoEntity.LineNumber} of xtr file", "Profile Entity", MessageBoxButton.OK, MessageBoxImage.Error);

                                        }
                                    }
                                }
                            }
                           

                        }
                        ;
                    }
                    // Straight-line endpoints are added only when there are no arcs at all; with
                    // arcs, only the end and PI PVIs above shape the profile.
                    if (circularCurveList.Count() == 0)
                    {
                        
                        
                        // Two lines from 0 to 100 and from 100 to 250 lead to PVIs being tried at
                        // 0, 100, 100 again and 250; an exception from any single call is
                        // swallowed.
                        foreach (VerticalAlignmentEntity tang in straightLinesList)
                        {
                            try
                            {
                                try
                                {
                                    newProfile.PVIs.AddPVI(tang.StartPoint.X, tang.StartPoint.Y);
                                }
                                catch { }
                                try
                                {
                                    newProfile.PVIs.AddPVI(tang.EndPoint.X, tang.EndPoint.Y);
                                }
                                catch { }
                            }
                            catch { }
                        }
                    }
                }
                catch { return; }
            }, false, false, false);
        }
        /// <summary>
        /// Returns false if the profile has any symmetric or asymmetric parabola, and shows one
        /// message listing their ids, each followed by ", ". An exception is swallowed and the
        /// current flag is returned, which is true unless a parabola was already found.
        /// </summary>
        public static bool IsAllowedProfile(ObjectId ID, Transaction ta)
        {
            bool isAllowed= true;
            try
            {
                Profile profile = ta.GetObject(ID, OpenMode.ForRead) as Profile;
                String message = $"Profile : { profile.Name } includes the entities that are not supported by the Welmeno ";
                foreach (ProfileEntity PE in profile.Entities)
                {
                    if (PE.EntityType == ProfileEntityType.ParabolaAsymmetric || PE.EntityType == ProfileEntityType.ParabolaSymmetric)
                    {
                        message += PE.EntityId.ToString()+", ";
                        isAllowed= false;
                    }
                }
                if (!isAllowed)
                    System.Windows.MessageBox.Show(message,"Not Supported Entities", MessageBoxButton.OK, MessageBoxImage.Error);

               


            }
            catch {  }
            return isAllowed;

        }
        /// <summary>
        /// Copies the collection into a list and orders it by StartStation, keeping the input order
        /// for equal stations. If ordering throws, the unsorted copy is returned; an empty
        /// collection gives an empty list.
        /// </summary>
        public static List<ProfileEntity> SortEntities(ProfileEntityCollection collection)
        {
            List<ProfileEntity> entities = new List<ProfileEntity>();
            List<ProfileEntity> profileEntities = new List<ProfileEntity>();
            foreach (ProfileEntity profileEntity in collection)
            {
                entities.Add(profileEntity);
            }
            try
            {
                entities = entities.OrderBy(PE => PE.StartStation).ToList();
                return entities;
            }
            catch
            {
                return entities;
            }
            

        }
    }
}
