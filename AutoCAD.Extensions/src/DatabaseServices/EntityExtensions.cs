using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AutoCAD.Extensions.DatabaseServices
{
    /// <summary>
    /// Extensions methods for Autodesk.AutoCAD.DatabaseServices.Entity
    /// </summary>
    public static class EntityExtensions
    {
        /// <summary>
        /// Adds the entity to the BlockTableRecord BlockTableRecord.CurrentSpaceId in the WorkingDatabase
        /// </summary>
        /// <returns>The ObjectId of the added entity</returns>
        public static ObjectId<T> AddToDatabase<T>(this T entity) where T : Entity
            => entity.AddToDatabase(HostApplicationServices.WorkingDatabase);

        /// <summary>
        /// Adds the entity to the BlockTableRecord specified in blockId
        /// </summary>
        /// <returns>The ObjectId of the added entity</returns>
        public static ObjectId<T> AddToDatabase<T>(this T entity, ObjectId<BlockTableRecord> blockId) where T : Entity
            => (ObjectId<T>)blockId.TheId.Database.Wrap(ta =>
            {
                // The record is opened for write because AppendEntity changes it; the entity joins
                // the block it was given, not necessarily the current space.
                using (var btr = ta.GetObject(blockId, OpenMode.ForWrite) as BlockTableRecord)
                {
                    // AppendEntity gives the entity its ObjectId and database; it must come before
                    // AddNewlyCreatedDBObject, which needs an entity that already belongs to a
                    // database.
                    var id = btr.AppendEntity(entity);
                    // Registering the new entity with the transaction lets the transaction manage
                    // it, so the addition is kept on commit and undone on abort.
                    ta.AddNewlyCreatedDBObject(entity, true);
                    return id;
                }
            });

        /// <summary>
        /// Adds the entity to the BlockTableRecord BlockTableRecord.CurrentSpaceId in the db
        /// </summary>
        /// <returns>The ObjectId of the added entity</returns>
        public static ObjectId<T> AddToDatabase<T>(this T entity, Database db) where T : Entity
            => entity.AddToDatabase((ObjectId<BlockTableRecord>)db.CurrentSpaceId);

        /// <summary>
        /// Will create an entity of type T in the database of HostApplicationServices.WorkingDatabase.
        /// If layerName is not empty. The Layer will be set of the entity
        /// If action is not null. The action will be applied to the entity.
        /// </summary>
        public static ObjectId<T> Create<T>(Action<T> action = null, string layerName = "") where T : Entity, new ()
        {
            // The new entity is built outside any database, so defaults are taken from the working
            // database before the caller's action runs.
            var entity = new T();
            // Defaults come first so that values set by the action or by layerName below override
            // them instead of being overwritten.
            entity.SetDatabaseDefaults();
            if (action != null)
                action(entity);
            // The layer is set after the action, so a non-empty layerName wins over any layer the
            // action set. The name is not checked against the layer table here.
            if (!string.IsNullOrEmpty(layerName))
                entity.Layer = layerName;

            // The entity goes to the current space of the working database, whatever database the
            // defaults came from.
            return entity.AddToDatabase();
        }

        /// <summary>
        /// Deletes the database entity.Does not work with ViewportTableRecord.
        /// </summary>
        public static void DeleteFromDatabase(this Entity entity)
        {
            // The method needs an active transaction and checks for one before touching the
            // entity.
            TransactionHelper.Check(nameof(DeleteFromDatabase));

            // A null entity or one never added to a database has nothing to erase, so the call
            // does nothing.
            if (entity == null || entity.ObjectId == ObjectId.Null)
                return;

            // Erase marks the object erased in the database; Dispose then releases the managed
            // wrapper, so the entity must not be used after this call.
            entity.Erase();
            entity.Dispose();
        }

        /// <summary>
        /// Gets an object property value by the property name form an ObjectId.Uses reflextion and asumes that the ObjectId is a  Autodesk.AutoCAD.DatabaseServices.Entity
        /// </summary>
        /// <typeparam name="T">The property type</typeparam>
        /// <param name="objectId">The ObjectId from an Autodesk.AutoCAD.DatabaseServices.Entity</param>
        /// <param name="propertyName">The Propertyname to get the value from</param>
        /// <returns>The property value</returns>
        [Obsolete("Use GetValue instead, for propertyName is also an expression. Obsolete since 04.90.2020.")]
        public static T GetProperty<T>(this ObjectId objectId, string propertyName)
        {
            return TransactionHelper.Wrap<T>(ta =>
            {
                using (var o = ta.GetObject(objectId, OpenMode.ForRead))
                    return GetProperty<T>(o, propertyName);
            }, false, true, false);
        }

        /// <summary>
        /// Gets an object property value by the property name form a Autodesk.AutoCAD.DatabaseServices.DBObject.Uses reflection to get the property
        /// </summary>
        /// <param name="obj">The Autodesk.AutoCAD.DatabaseServices.DBObject to read the property from.</param>
        /// <param name="propertyName">The Propertyname to get the value from</param>
        /// <returns>The property value. Returns the default value if the property was not found</returns>
        [Obsolete("Use GetValue instead, for propertyName is also an expression. Obsolete since 04.09.2020")]
        public static T GetProperty<T>(this DBObject obj, string propertyName)
        {

            // The search walks up the base types, so a property declared on a base class such as
            // Entity is found from a derived type.
            System.Reflection.PropertyInfo propertyInfo = GetReadProperty(obj.GetType(), propertyName);
            if (propertyInfo != null)
            {
                try
                {
                    // A getter that throws gives the default of T. A property whose value cannot
                    // be cast to T still throws InvalidCastException.
                    return (T)propertyInfo.GetValue(obj);
                }
                catch (TargetInvocationException)
                {
                    return default(T);
                }
            }
            else
            {
                return default(T);
            }
        }
        /// <summary>
        /// Recurses from the given type through its base types; it returns null once past
        /// System.Object, whose BaseType is null.
        /// </summary>
        private static System.Reflection.PropertyInfo GetReadProperty(this Type type, string propertyName)
        {
            if (type == null)
                return null;

            // Type.GetProperty throws AmbiguousMatchException if the name matches more than one
            // public property, for example one hidden by a derived class.
            var propertyInfo = type.GetProperty(propertyName);
            if (propertyInfo != null && propertyInfo.CanRead)
                return propertyInfo;


            return GetReadProperty(type.BaseType, propertyName);
        }

        /// <summary>
        /// Gets the type of the object behind the ObjectId
        /// </summary>
        /// <param name="objectId">The ObjectId of the object</param>
        /// <returns>The type of the object</returns>
        public static Type GetUnderlyingType(this ObjectId objectId) => TransactionHelper.Wrap<Type>(_ =>
        {
            // Opened through the ObjectId rather than the transaction argument, so it uses the top
            // transaction that Wrap provides.
            using (var obj = objectId.GetObject(OpenMode.ForRead))
                return obj.GetType();
        }, false, false, false);


        /// <summary>
        /// Gets an object property value by the property name from an ObjectId.Uses reflection and asumes that the ObjectId is a Autodesk.AutoCAD.DatabaseServices.Entity
        /// </summary>
        /// <typeparam name="T">The property type</typeparam>
        /// <param name="objectId">The ObjectId from an Autodesk.AutoCAD.DatabaseServices.Entity</param>
        /// <param name="expression">The Propertyname to get the value from</param>
        /// <returns>The property value</returns>
        public static T GetValue<T>(this ObjectId objectId, string expression)
        {
            return TransactionHelper.Wrap<T>(ta =>
            {
                using (var o = ta.GetObject(objectId, OpenMode.ForRead))
                    return GetValue<T>(o, expression, ta);
            }, false, true, false);
        }

        /// <summary>
        /// Gets an object property value by the property name form an ObjectId.Uses reflection and asumes that the ObjectId is a Autodesk.AutoCAD.DatabaseServices.Entity
        /// </summary>
        /// <typeparam name="T">The property type</typeparam>
        /// <param name="obj">The Dbobject</param>
        /// <param name="expression">The Propertyname to get the value from</param>
        /// <returns>The property value</returns>
        public static T GetValue<T>(this DBObject obj, string expression, Autodesk.AutoCAD.DatabaseServices.Transaction ta)
        {
            try
            {
                // The expression is split on dots, so "LayerId.Name" reads LayerId and then Name
                // on the record that id opens. Each part is a property name or a parameterless
                // method name ending in "()".
                return (T)obj.GetValue(expression.Split('.'), ta);
            }
            catch (TargetInvocationException)
            {
                // Only an exception thrown inside a getter or method gives the default; any other
                // failure is wrapped with the expression and the object in its message.
                return default;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error evaluationg Expression {expression} on {obj}", ex);
            }
        }


        /// <summary>
        /// Gets the last dotted property. If <paramref name="subexpressions"/> is empty, the object itself is being returned.
        /// </summary>
        /// <param name="obj">Object that is going to be evaluated</param>
        /// <param name="subexpressions">Dotted substrings of the property name/extension dictionary entry</param>
        /// <returns>Returns last dotted property</returns>
        private static object GetValue(this object obj, IEnumerable<string> subexpressions, Autodesk.AutoCAD.DatabaseServices.Transaction ta)
        {
            // The recursion ends when every part has been used; the value reached so far is the
            // result.
            if (!subexpressions.Any())
                return obj;

            // An ObjectId is opened for read and the same parts are applied to the opened object,
            // so ids in the middle of a path are followed without using up a part.
            if (obj is ObjectId)
            {
                var id = (ObjectId)obj;
                using (var o = ta.GetObject(id, OpenMode.ForRead))
                    return o.GetValue(subexpressions, ta);
            }
            else
            {
                var subexpression = subexpressions.First();
                if (subexpression.EndsWith("()"))
                {
                    // "Name()" becomes a call to the public parameterless method Name; a method
                    // with parameters, or one that is overloaded, fails here.
                    return obj.GetType().GetMethod(subexpression.Replace("()","")).Invoke(obj, null).GetValue(subexpressions.Skip(1), ta);
                }
                else
                {
                    // A missing property gives a null PropertyInfo here, so an unknown name raises
                    // an exception that the public GetValue wraps.
                    return obj.GetType().GetReadProperty(subexpression).GetValue(obj).GetValue(subexpressions.Skip(1), ta);
                }
            }
        }

        /// <summary>
        /// Checks if the db contains a specified lineType 
        /// </summary>
        /// <param name="entity">The entity to change the linetype to</param>
        /// <param name="lineType">The name of the linetype. e.g. continuous. case sensitive</param>
        /// <returns>True if the linetype was assigned.False otherwise</returns>
        public static bool SetLineType(this Entity entity, string lineType)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            // The transaction starts on the working database, so the linetype is looked up and
            // loaded there, not in the entity's own database.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LinetypeTable lttab = (LinetypeTable)db.LinetypeTableId.GetObject(OpenMode.ForRead);
                // Has compares names, so a linetype that is already loaded is assigned without
                // reading the file.
                if (!lttab.Has(lineType))
                {
                    try
                    {
                        // Loads only the named linetype from acadiso.lin into the database.
                        db.LoadLineTypeFile(lineType, "acadiso.lin");
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        // This error status is treated as a missing linetype: the method returns
                        // false and leaves the entity unchanged. Any other error aborts the
                        // transaction and is rethrown.
                        if (ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.UndefinedLineType)
                        {
                            tr.Commit();
                            return false;
                        }
                        else
                        {
                            tr.Abort();
                            throw;
                        }
                    }
                }

                // The lookup comes after the load, so it also finds a linetype that was just added
                // to the table.
                entity.LinetypeId = lttab[lineType];
                tr.Commit();
                return true;
            }
        }
    }
}
