/*
 * Carries a prompt status and string together with a typed entity id and the point where it was
 * picked; GetEntityId fills it with a null id and the origin when nothing was picked.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace AutoCAD.Extensions.EditorInput
{
    public class PromptEntityIdResult<T> : PromptResult
        where T : DBObject
    {
        public Extensions.DatabaseServices.ObjectId<T> PickedEntity { get; }
        public Point3d PickedPoint { get; }

        public PromptEntityIdResult(PromptStatus status, string stringResult, Extensions.DatabaseServices.ObjectId<T> pickedEntity, Point3d pickedPoint)
            : base(status, stringResult)
        {
            PickedEntity = pickedEntity;
            PickedPoint = pickedPoint;
        }
    }
}
