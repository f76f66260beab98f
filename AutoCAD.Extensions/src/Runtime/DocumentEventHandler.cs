using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System;

namespace AutoCAD.Extensions.Runtime
{
    /// <summary>
    /// Base class for event handling on a document.
    /// </summary>
    public abstract class DocumentEventHandler : IDisposable
    {
        /// <summary>
        /// The document that is handled.
        /// </summary>
        public Document Document { get; }
        /// <summary>
        /// Registers event handlers for this document.
        /// </summary>
        /// <param name="document"></param>
        public DocumentEventHandler(Document document)
        {
            // Subscribing happens in this base constructor, so the overrides can be called before
            // a derived constructor has assigned its own fields. Every event added here must also
            // be removed in Dispose.
            Document = document;
            Document.CommandEnded += OnCommandEnded;
            Document.Database.BeginSave += OnBeginSave;
            Document.Database.ObjectErased += OnObjectErased;
            Document.Database.ObjectModified += OnObjectModified;
        }
        /// <summary>
        /// Event handler for when a document is about to save.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnBeginSave(object sender, DatabaseIOEventArgs e)
        { }
        /// <summary>
        /// Event handler for when a command has ended.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnCommandEnded(object sender, CommandEventArgs e)
        { }
        /// <summary>
        /// Event handler for when an object was erased.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnObjectErased(object sender, ObjectErasedEventArgs e)
        { }
        /// <summary>
        /// Event handler for when an object was modified.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnObjectModified(object sender, ObjectEventArgs e)
        { }
        /// <summary>
        /// Unregisters the event handlers of the document.
        /// </summary>
        public void Dispose()
        {
            // Dispose removes the same method groups the constructor added. Document.Database is
            // read again here, so it must still be the database that was subscribed to.
            Document.CommandEnded -= OnCommandEnded;
            Document.Database.BeginSave -= OnBeginSave;
            Document.Database.ObjectErased -= OnObjectErased;
            Document.Database.ObjectModified -= OnObjectModified;
        }
    }
}
