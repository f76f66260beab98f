/*
 * Represents a surveyed point with a code, a number, coordinates and text attributes. A point is
 * built either from a split text record or from a Civil 3D COGO point, and is written back out as
 * one tab-separated line. The array constructor reads fields by fixed position and guards each
 * one, so a short or malformed record still yields an object with empty strings and zero
 * coordinates. The COGO constructor takes its text attributes from user-defined properties matched
 * by name and its coordinates from the point's location. WritePointEntities emits the fields in
 * the same order the array constructor reads them.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.IO;

namespace Welmeno.Model.Common
{
    public class TopoPoint
    {
        public string Prefix { get; set; }
        public string PointCode { get; set; }
        public string PointNumber { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public string DateOfCreation { get; set; }
        public string Comment { get; set; }
        public string Creator { get; set; }
        public string TrackCANT { get; set; }
        public string TrackAzimuth { get; set; }

        /// <summary>
        /// Field order is prefix, point code, point number, X, Y, Z, date, comment, creator, cant,
        /// azimuth. Each field has its own try, so a missing index yields "" or 0, and a number
        /// that fails invariant-culture parsing yields 0. For example, a five-element record sets X
        /// and Y and leaves Z at 0 and every later string empty.
        /// </summary>
        public TopoPoint(string[] elements)
        {
            // The outer try catches a null or empty array at elements[0]; every field then stays
            // null or 0, because the per-field defaults are never reached.
            try
            {
                this.Prefix = elements[0];
                try
                {
                    this.PointCode = elements[1];
                }
                catch
                {
                    this.PointCode = "";
                }
                try
                {
                    this.PointNumber = elements[2];
                }
                catch
                {
                    this.PointNumber = "";
                }
                try
                {
                    this.X = Convert.ToDouble(elements[3], System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    this.X = 0;
                }
                try
                {
                    this.Y = Convert.ToDouble(elements[4], System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    this.Y = 0;
                }
                try
                {
                    this.Z = Convert.ToDouble(elements[5], System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    this.Z = 0;
                }
                try
                {
                    this.DateOfCreation = elements[6];
                }
                catch
                {
                    this.DateOfCreation = "";
                }
                try
                {
                    this.Comment = elements[7];
                }
                catch
                {
                    this.Comment = "";
                }
                try
                {
                    this.Creator = elements[8];
                }
                catch
                {
                    this.Creator = "";
                }
                try
                {
                    this.TrackCANT = elements[9];
                }
                catch
                {
                    this.TrackCANT = "";
                }
                try
                {
                    this.TrackAzimuth = elements[10];
                }
                catch
                {
                    this.TrackAzimuth = "";
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fails unless the drawing has a point classification named "Welmeno"; that lookup is
        /// outside any try.
        /// </summary>
        public TopoPoint(CogoPoint point)
        {
            // Only the seven names below are read; any other property in the classification is
            // skipped, and a field with no matching property stays null.
            foreach (UDPString udpDef in CivilApplication.ActiveDocument.PointUDPClassifications["Welmeno"].UDPs)
            {
                if (udpDef.Name == "Welmeno_Cant")
                {
                    try
                    {
                        // A failed read leaves the field null rather than empty.
                        this.TrackCANT = point.GetUDPValue(udpDef);
                    }
                    catch
                    {

                    }
                }
                else if (udpDef.Name == "Welmeno_Date")
                {
                    try
                    {
                        this.DateOfCreation = point.GetUDPValue(udpDef);
                    }
                    catch
                    {

                    }
                }
                else if (udpDef.Name == "Welmeno_Azimut")
                {
                    try
                    {
                        this.TrackAzimuth = point.GetUDPValue(udpDef);
                    }
                    catch
                    {

                    }
                }
                else if (udpDef.Name == "Welmeno_Remark")
                {
                    try
                    {
                        this.Comment = point.GetUDPValue(udpDef);
                    }
                    catch
                    {

                    }
                }
                else if (udpDef.Name == "Welmeno_Creator")
                {
                    try
                    {
                        this.Creator = point.GetUDPValue(udpDef);
                    }
                    catch
                    {

                    }
                }
                else if (udpDef.Name == "Welmeno_Number")
                {
                    try
                    {
                        this.PointNumber = point.GetUDPValue(udpDef);
                    }
                    catch
                    {

                    }
                }
                else if (udpDef.Name == "Welmeno_SBB_Code")
                {
                    try
                    {
                        this.PointCode = point.GetUDPValue(udpDef);
                    }
                    catch
                    {

                    }
                }
            }
            try
            {
                // Points taken from the drawing always get the prefix "P".
                this.Prefix = "P";
                try
                {
                    this.X = point.Location.X;
                }
                catch
                {
                    this.X = 0;
                }
                try
                {
                    this.Y = point.Location.Y;
                }
                catch
                {
                    this.Y = 0;
                }
                try
                {
                    // A NaN or infinite elevation is replaced by 0 so the written line stays
                    // numeric; for example, NaN gives Z = 0.
                    if (Double.IsNaN(point.Location.Z) || Double.IsInfinity(point.Location.Z))
                    {
                        this.Z = 0;
                    }
                    else
                    {
                        this.Z = point.Location.Z;
                    }
                }
                catch
                {
                    this.Z = 0;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the eleven fields tab-separated, in the order the array constructor reads them.
        /// Numbers are formatted with the invariant culture, so a decimal point is used, and null
        /// strings come out as empty text. The writer is neither flushed nor closed here, so the
        /// caller owns it.
        /// </summary>
        public void WritePointEntities(StreamWriter sw)
        {
            sw.WriteLine(this.Prefix + "\t" + this.PointCode + "\t" + this.PointNumber + "\t" + Convert.ToString(this.X, System.Globalization.CultureInfo.InvariantCulture) + "\t" + Convert.ToString(this.Y, System.Globalization.CultureInfo.InvariantCulture) + "\t" + Convert.ToString(this.Z, System.Globalization.CultureInfo.InvariantCulture) + "\t" + this.DateOfCreation + "\t" + this.Comment + "\t" + this.Creator + "\t" + this.TrackCANT + "\t" + this.TrackAzimuth);
        }


    }
}
