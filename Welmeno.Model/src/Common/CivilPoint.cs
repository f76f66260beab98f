/*
 * Turns survey points into Civil 3D COGO points and reads a point group's points back.
 * CreateCogoPoint adds the point to the caller's collection and writes an "SBB_" description built
 * from the point code. It then makes sure a group with that same name exists, whose query selects
 * exactly that description, and fills the Welmeno attributes. GetCogoPoints goes the other way,
 * from a group's point numbers to point objects. Both open objects through ObjectId.GetObject, so
 * they expect a transaction to be open around them.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AutoCAD.Extensions;
using AutoCAD.Extensions.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welmeno.Model.Common
{
    public class CivilPoint
    {
        /// <summary>
        /// Adds one point, puts it in a point group named after its code, then fills the "Welmeno"
        /// user-defined attributes. A failure reaches the caller, except a rejected attribute value,
        /// which skips only that attribute.
        /// </summary>
        public static void CreateCogoPoint(TopoPoint point, CogoPointCollection cogoPoints, ObjectId styleID, ObjectId labelStyleID)
        {
            {
                // civDoc and CivilApplication.ActiveDocument, used directly below, refer to the
                // same active document.
                CivilDocument civDoc = CivilApplication.ActiveDocument;
                Point3d pointLocation = new Point3d(point.X, point.Y, point.Z);
                // The new point is placed at the survey point's X, Y and Z unchanged.
                ObjectId cogoPointID = cogoPoints.Add(pointLocation, false);
                CogoPoint cogoPt = cogoPointID.GetObject(OpenMode.ForWrite) as CogoPoint;

                // The raw description doubles as the grouping key. Code "12" gives "SBB_12", which
                // the group query below matches exactly.
                string pointGroupName = "SBB_" + point.PointCode;
                cogoPt.RawDescription = pointGroupName;
                // A null style id leaves the style the new point was created with.
                if (styleID != ObjectId.Null) cogoPt.StyleId = styleID;
                if (labelStyleID != ObjectId.Null) cogoPt.LabelStyleId = labelStyleID;
                // Both branches below overwrite this, so the placeholder value is never used.
                ObjectId pointGroupId = new ObjectId();
                // The group name and the point's raw description are the same string, so one
                // lookup decides whether the group and its query must be made.
                if (!CivilApplication.ActiveDocument.PointGroups.Contains(pointGroupName))
                {

                    pointGroupId = CivilApplication.ActiveDocument.PointGroups.Add(pointGroupName);
                    PointGroup newPntGrp = pointGroupId.GetObject(OpenMode.ForWrite) as PointGroup;
                    CustomPointGroupQuery customPntGrpQuery = new CustomPointGroupQuery();
                    // No wildcard, so group "SBB_1" does not pick up "SBB_12" points.
                    string queryString = string.Format("(RawDescription = 'SBB_{0}')", point.PointCode);
                    customPntGrpQuery.QueryString = queryString;
                    // The query is attached only when the group is created; an existing group
                    // keeps whatever query it already has.
                    newPntGrp.SetQuery(customPntGrpQuery);
                    // Ties the new group to the "Welmeno" classification, the same one whose
                    // attributes are written below.
                    newPntGrp.UseCustomClassification("Welmeno");

                   

                }
                else
                {
                    // civDoc is the same active document that the Contains check used.
                    pointGroupId = civDoc.PointGroups[pointGroupName];
                    PointGroup pointGroup = pointGroupId.GetObject(OpenMode.ForWrite) as PointGroup;
                    // Update re-evaluates the existing group so that its membership can take in
                    // the point just described.
                    pointGroup.Update();


                   
                }
                // An exception from here on reaches the caller before the remaining attributes
                // are set.
                foreach (UDPString udp in civDoc.PointUDPClassifications["Welmeno"].UDPs)
                {
                    // Only these seven attribute names get a value, each taken from the matching
                    // TopoPoint property; other attributes in the classification stay unset.
                    if (udp.Name == "Welmeno_Cant")
                    {
                        try
                        {
                            cogoPt.SetUDPValue(udp, point.TrackCANT);
                        }
                        catch
                        {

                        }
                    }
                    else if (udp.Name == "Welmeno_Date")
                    {
                        try
                        {
                            cogoPt.SetUDPValue(udp, point.DateOfCreation);
                        }
                        catch
                        {

                        }
                    }
                    else if (udp.Name == "Welmeno_Azimut")
                    {
                        try
                        {
                            cogoPt.SetUDPValue(udp, point.TrackAzimuth);
                        }
                        catch { }

                    }
                    else if (udp.Name == "Welmeno_Remark")
                    {
                        try
                        {
                            cogoPt.SetUDPValue(udp, point.Comment);
                        }
                        catch { }

                    }
                    else if (udp.Name == "Welmeno_Creator")
                    {
                        try
                        {
                            cogoPt.SetUDPValue(udp, point.Creator);
                        }
                        catch { }

                    }
                    else if (udp.Name == "Welmeno_Number")
                    {
                        try
                        {
                            cogoPt.SetUDPValue(udp, point.PointNumber);
                        }
                        catch
                        {
                        }

                    }
                    else if (udp.Name == "Welmeno_SBB_Code")
                    {
                        try
                        {
                            cogoPt.SetUDPValue(udp, point.PointCode); ;
                        }
                        catch
                        {

                        }
                    }

                }
            }
        }
        /// <summary>
        /// Points come back in the order GetPointNumbers returns them, each opened for read; an
        /// empty group gives an empty list.
        /// </summary>
        public static List<CogoPoint> GetCogoPoints(PointGroup ptGroup)
        {
            // Point numbers are resolved against the active document's point collection, not
            // against the group's own database.
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            // Convert uint point numbers to CogoPoints
            return ptGroup.GetPointNumbers()
                          .Select(p => civDoc.CogoPoints.GetPointByPointNumber(p).GetObject(OpenMode.ForRead) as CogoPoint)
                          .ToList();
        }

    }

}
