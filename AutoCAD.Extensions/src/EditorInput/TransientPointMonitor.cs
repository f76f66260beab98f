/*
 * Keeps a transient graphic on screen that follows the cursor for as long as this object lives.
 * The constructor registers the drawable and subscribes to the editor's PointMonitor event. Each
 * cursor move passes the raw point to the caller's update action and then redraws the graphic.
 * Disposing unsubscribes and erases the transients.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using System;

namespace AutoCAD.Extensions.EditorInput
{
    public class TransientPointMonitor : IDisposable
    {
        private readonly Editor _editor;
        private readonly Drawable _transientGraphic;
        private readonly Action<Point3d> _update;

        public TransientPointMonitor(Editor editor, Drawable transientGraphic, Action<Point3d> update)
        {
            _transientGraphic = transientGraphic;
            // Dispose erases with the same drawing mode and the same 128 value given here; the two
            // calls must stay matched.
            TransientManager.CurrentTransientManager.AddTransient(
                _transientGraphic,
                TransientDrawingMode.DirectShortTerm,
                128,
                new IntegerCollection());
            _editor = editor;
            _update = update;
            _editor.PointMonitor += Editor_PointMonitor;
        }

        void Editor_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            // RawPoint is the cursor point without object snap; the update action runs first so
            // that the redraw shows the changed graphic.
            _update(e.Context.RawPoint);
            TransientManager.CurrentTransientManager.UpdateTransient(
                _transientGraphic,
                new IntegerCollection());
        }

        public void Dispose()
        {
            _editor.PointMonitor -= Editor_PointMonitor;
            // Transients are erased by mode and the 128 value rather than by drawable, so this
            // call does not refer to _transientGraphic itself.
            TransientManager.CurrentTransientManager.EraseTransients(
                TransientDrawingMode.DirectShortTerm,
                128,
                new IntegerCollection());
        }
    }
}
