/*
 * Wraps the editor's entity and selection prompts so that they return ids typed by a DBObject
 * subclass. GetEntityId lets the user pick one object, restricted to given classes, and hands an
 * empty reply to a caller-supplied fallback that can produce an id by other means. GetSelectionIds
 * restricts the selection in one of two ways. With allowed types, it uses a DXF-name filter built
 * from those types. With none, it uses a SelectionAdded handler that drops objects not derived
 * from T, and this handler is attached only for the one GetSelection call.
 */
using AutoCAD.Extensions.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoCAD.Extensions.EditorInput
{
    public static class PromptEntityExtension
    {
        public static PromptEntityIdResult<T> GetEntityId<T>(this Editor ed, string message, Func<ObjectId<T>> promptEntity, params Type[] allowedTypes)
            where T : DBObject
        {
            var peo = new PromptEntityOptions(message);
            // The prompt text doubles as the reject message shown when an object of a disallowed
            // class is picked.
            peo.SetRejectMessage(message);
            // With no allowed types, T itself is the allowed class; the false argument turns off
            // exact matching, so subclasses are accepted too.
            if (allowedTypes.Length == 0)
                peo.AddAllowedClass(typeof(T), false);
            else
                foreach (var at in allowedTypes)
                    peo.AddAllowedClass(at, false);
            // AllowNone lets Enter end the prompt with status None, which is the case that
            // triggers the fallback.
            peo.AllowNone = true;

            var per = ed.GetEntity(peo);
            // A pick gives OK with the picked id and point. None with a fallback calls that
            // fallback. Anything else, including None without a fallback, is reported as Cancel
            // with a null id.
            if (per.Status == PromptStatus.OK)
                return new PromptEntityIdResult<T>(
                    PromptStatus.OK,
                    per.StringResult,
                    (ObjectId<T>)per.ObjectId,
                    per.PickedPoint);
            else if (per.Status == PromptStatus.None && promptEntity != null)
            {
                // A non-null fallback id is reported as OK with the origin as its picked point; a
                // null id becomes None.
                var id = promptEntity();
                if (id.IsNull == false)
                    return new PromptEntityIdResult<T>(
                        PromptStatus.OK,
                        string.Empty,
                        id,
                        Point3d.Origin);
                else
                    return new PromptEntityIdResult<T>(
                        PromptStatus.None,
                        string.Empty,
                        ObjectId<T>.Null,
                        Point3d.Origin);
            }
            else
                return new PromptEntityIdResult<T>(
                    PromptStatus.Cancel,
                    string.Empty,
                    ObjectId<T>.Null,
                    Point3d.Origin);
        }

        public static IEnumerable<ObjectId<T>> GetSelectionIds<T>(this Editor ed, string message, params Type[] allowedTypes)
            where T : DBObject
        {
            var pso = new PromptSelectionOptions { MessageForAdding = message };

            var returnType = typeof(T);

            PromptSelectionResult psr;
            // The allowed types become one OR group of DXF start names; e.g. Line and Circle give
            // "LINE,CIRCLE" between "<OR" and "OR>".
            if (allowedTypes.Any())
            {
                var filter = new SelectionFilter(new[]
                {
                    new TypedValue((int)DxfCode.Operator, "<OR"),
                    new TypedValue((int)DxfCode.Start, string.Join(",", allowedTypes.Select(t =>  {
                        // Each type is checked while the filter string is built, so an unsuitable
                        // type throws before any prompt appears; a class without a DXF name cannot
                        // appear in a DxfCode.Start filter.
                        if (!returnType.IsAssignableFrom(t))
                            throw new InvalidCastException(
                                $"Allowed type {t} is not assignable to return type {returnType}.");
                        var rt = RXObject.GetClass(t);
                        if (string.IsNullOrEmpty(rt.DxfName))
                            throw new ArgumentException(
                                $"Allowed type {t} must not be abstract. (RXClass.DxfName must not be empty.)");
                        return rt.DxfName;
                    }))),
                    new TypedValue((int)DxfCode.Operator, "OR>")
                });
                psr = ed.GetSelection(pso, filter);
            }
            else
            {
                var rtcls = RXObject.GetClass(returnType);
                // Without allowed types, the check runs as objects are added: any added object
                // whose class is neither T nor derived from T is removed from the selection.
                SelectionAddedEventHandler handler = (a, e) =>
                {
                    var addedObjectIds = e.AddedObjects.GetObjectIds();
                    for (int i = 0; i < addedObjectIds.Length; i++)
                        if (!addedObjectIds[i].ObjectClass.IsDerivedFrom(rtcls))
                            e.Remove(i);
                };

                // The handler is subscribed only around this GetSelection call, so other prompts
                // are not filtered.
                ed.SelectionAdded += handler;
                psr = ed.GetSelection(pso);
                ed.SelectionAdded -= handler;
            }

            // The ids are cast lazily during enumeration; any status other than OK gives an empty
            // sequence.
            if (psr.Status == PromptStatus.OK)
                return psr.Value
                          .Cast<SelectedObject>()
                          .Select(o => (ObjectId<T>)o.ObjectId);
            else
                return Enumerable.Empty<ObjectId<T>>();
        }
    }
}
