/*
 * Holds one group of topographic points that share a point code, together with the point style,
 * label style, layer and checked flag shown for that group in a data grid. The constructor takes a
 * split record, uses its second element as the code and builds the first point from the same
 * record, and later records with the same code can be appended through AddPoint. Every settable
 * scalar property raises PropertyChanged so that bound grid cells refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCAD.Extensions.DatabaseServices;

namespace Welmeno.Model.Common
{
    /// <summary>
    /// Modèle de données pour pouvoir utiliser les propriétés natives des DataGrid
    /// </summary>
    public class TopoPointObject : INotifyPropertyChanged
    {
        private string _pointCode;
        private bool _IsChecked;
        private string _PointStyle;
        private string _LabelStyle;
        private ObjectId<Autodesk.AutoCAD.DatabaseServices.LayerTableRecord> _pointLayer;
        public string PointCode
        {
            set
            {
                _pointCode = value;
                NotifyPropertyChanged();
            }
            get => _pointCode;
        }
        public bool IsChecked
        {
            set
            {
                _IsChecked = value;
                NotifyPropertyChanged();
            }
            get => _IsChecked;
        }

        public string PointStyle
        {
            set {
                _PointStyle = value;
                NotifyPropertyChanged();
            }
            get => _PointStyle;
        }
        public string LabelStyle
        {
            set
            {
                _LabelStyle = value;
                NotifyPropertyChanged();
            }
            get => _LabelStyle;
        }

        public ObjectId<Autodesk.AutoCAD.DatabaseServices.LayerTableRecord> PointLayer
        {
            set
            {
                _pointLayer = value;
                NotifyPropertyChanged();
            }
            get => _pointLayer;
        }
        /// <summary>
        /// Replacing or adding to this list raises no PropertyChanged, so a bound grid sees a
        /// change in the point count only when it reads the object again.
        /// </summary>
        public List<TopoPoint> Points { set; get; }
        public TopoPointObject(string[] elements)
        {
            IsChecked = true;
            // elements must hold at least two entries, and index 1 is the code. PointCode is set
            // before the two style lookups below because they read it.
            PointCode = elements[1];
            // The list must exist before AddPoint runs, because AddPoint adds the same record as
            // the group's first point.
            Points = new List<TopoPoint>();
            AddPoint(elements);
            PointStyle = CivilHelper.GetPointStyleName(PointCode);
            LabelStyle = CivilHelper.GetPointLabelStyleName(PointCode);

        }
        public void AddPoint(string[] elements) {
            Points.Add(new TopoPoint(elements));
        
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // The above uses a Caller Attribute so the 'propertyName' parameter will 
            // automatically get the property name of the caller if not supplied.
            // 
            // e.g. NotifyPropertyChanged();
            // or   NotifyPropertyChanged("MyProperty");

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
