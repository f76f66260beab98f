using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AutoCAD.Extensions.Runtime
{
    /// <summary>
    /// Manages document event handlers (<see cref="DocumentEventHandler"/>).
    /// </summary>
    public class DocumentEventHandlers
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static DocumentEventHandlers? _instance;
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static DocumentEventHandlers Instance
        {
            get
            {
                // The instance is created on the first Register or Get. Its constructor reads
                // Application.DocumentManager, so this first access must happen while the
                // application is running.
                if (_instance == null)
                {
                    _instance = new DocumentEventHandlers();
                }
                return _instance;
            }
        }

        /// <summary>
        /// All document event handlers.
        /// </summary>
        private Dictionary<Document, HashSet<DocumentEventHandler>> DocumentHandlers { get; } = [];
        /// <summary>
        /// All types of event handlers that were registered, and the function to create it.
        /// </summary>
        private Dictionary<Type, Func<Document, DocumentEventHandler>> RegisteredHandlers { get; } = [];

        /// <summary>
        /// Sets up the event handlers for all existing documents, and listens for new documents created, and setup the event handlers for those.
        /// Also releases all document event handlers for a document when it's closed. This will dispose those handlers.
        /// </summary>
        private DocumentEventHandlers()
        {
            // Documents that are already open start with an empty set. Register fills it later,
            // because Register walks every key.
            foreach (Document document in Application.DocumentManager)
            {
                DocumentHandlers.Add(document, []);
            }
            // A new document gets one handler per registered type, each built by the stored
            // factory.
            Application.DocumentManager.DocumentCreated += (object? s, DocumentCollectionEventArgs e) =>
            {
                HashSet<DocumentEventHandler> documentHandlers = [];
                foreach (var handler in RegisteredHandlers.Values)
                {
                    documentHandlers.Add(handler(e.Document));
                }
                DocumentHandlers.Add(e.Document, documentHandlers);
            };
            // The entry is removed before its handlers are disposed. From this point, Get for this
            // document throws KeyNotFoundException, because Get uses the indexer.
            Application.DocumentManager.DocumentToBeDestroyed += (object? s, DocumentCollectionEventArgs e) =>
            {
                if (DocumentHandlers.TryGetValue(e.Document, out var handlers))
                {
                    DocumentHandlers.Remove(e.Document);
                    foreach (var handler in handlers)
                    {
                        handler.Dispose();
                    }
                }
            };
        }

        /// <summary>
        /// Gets the instance of the document event handler for the given document.
        /// </summary>
        /// <typeparam name="T">The type of the event handler.</typeparam>
        /// <param name="document">The document for which to get the event handler.</param>
        /// <returns>The instance of the document event handler for the given document.</returns>
        public static T Get<T>(Document document) => Instance.DocumentHandlers[document].OfType<T>().FirstOrDefault()!;

        /// <summary>
        /// Registers a document event handler.
        /// </summary>
        /// <typeparam name="THandler">The type of the document event handler.</typeparam>
        /// <param name="create">The function to create the document event handler to register.</param>
        public static void Register<THandler>(Func<Document, THandler> create) where THandler : DocumentEventHandler
        {
            // Only the first factory for each type is kept for future documents. The given create
            // is still run for every open document, so repeating Register adds another handler of
            // the same type to each of them.
            if (!Instance.RegisteredHandlers.ContainsKey(typeof(THandler)))
            {
                Instance.RegisteredHandlers.Add(typeof(THandler), create);
            }
            foreach (var document in Instance.DocumentHandlers.Keys)
            {
                Instance.DocumentHandlers[document].Add(create(document));
            }
        }
    }
}
