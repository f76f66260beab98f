using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Linq;

namespace AutoCAD.Extensions.DatabaseServices
{
    /// <summary>
    /// For opening extension dictionaries <see cref="ExtensionDictionary.Get(DBObject, string, OpenMode)"/>
    /// and modifying <see cref="ExtensionDictionary.Get{T}(string)"/>, <see cref="ExtensionDictionary.GetMany{T}(string)"/>, 
    /// <see cref="ExtensionDictionary.Set(string, TypedValue[])"/>, <see cref="ExtensionDictionary.Set(string, double[])"/>, <see cref="ExtensionDictionary.Set(string, int[])"/>, 
    /// <see cref="ExtensionDictionary.Set(string, long[])"/>, <see cref="ExtensionDictionary.Set(string, bool[])"/>, <see cref="ExtensionDictionary.Set(string, string[])"/>. The dictionary
    /// Should be disposed once your done.
    /// </summary>
    public class ExtensionDictionary : IDisposable
    {
        /// <summary>
        /// The application dictionary of the object
        /// </summary>
        private readonly DBDictionary _dbDictionary;

        /// <summary>
        /// Wraps the <paramref name="dbDictionary"/>
        /// </summary>
        public ExtensionDictionary(DBDictionary dbDictionary)
        {
            _dbDictionary = dbDictionary;
        }

        /// <summary>
        /// Opens an extension dictionary with the specified OpenMode.You should always open the dictionary with ForRead if you only need to read in the values.
        /// If the dictionary does not exist, a new one will be created if possible. If not possible (OpenMode.ForRead), an empty one gets returned.
        /// </summary>
        public static ExtensionDictionary Get(ObjectId id, string application, OpenMode openMode) => id.Database.Wrap(ta =>
        {
            // The owner is opened only for read; Get upgrades it when a dictionary has to be
            // created.
            using (var dbObject = ta.GetObject(id, OpenMode.ForRead))
                return Get(dbObject, application, openMode);
        });

        /// <summary>
        /// Opens an extension dictionary with the specified OpenMode.You should always open the dictionary with ForRead if you only need to read in the values.
        /// If the dictionary does not exist, a new one will be created if possible. If not possible (OpenMode.ForRead), an empty one gets returned.
        /// </summary>
        public static ExtensionDictionary Get(DBObject dbObject, string application, OpenMode openMode) => dbObject.Database.Wrap(ta =>
        {
            // With no extension dictionary and read access, an empty detached dictionary is
            // returned, so reads give defaults and nothing is written to the drawing.
            if (dbObject.ExtensionDictionary.IsNull)
            {
                if (openMode == OpenMode.ForRead)
                    return new ExtensionDictionary(new DBDictionary());

                // Creating an extension dictionary changes the owner, so it has to be opened for
                // write first.
                dbObject.UpgradeOpen();
                dbObject.CreateExtensionDictionary();
                using (var extensionDictionary = (DBDictionary)ta.GetObject(dbObject.ExtensionDictionary, OpenMode.ForWrite))
                    return new ExtensionDictionary(CreateApplicationDictionary(extensionDictionary, application, ta));
            }
            else
            {
                using (var extensionDictionary = (DBDictionary)ta.GetObject(dbObject.ExtensionDictionary, OpenMode.ForRead))
                {
                    // The same rule applies per application: a missing entry gives an empty
                    // dictionary for reads and is created only for write access.
                    if (!extensionDictionary.Contains(application))
                    {
                        if (openMode == OpenMode.ForRead)
                            return new ExtensionDictionary(new DBDictionary());

                        extensionDictionary.UpgradeOpen();
                        return new ExtensionDictionary(CreateApplicationDictionary(extensionDictionary, application, ta));
                    }

                    // An existing application dictionary is opened in the requested mode, so Set
                    // works only when it was opened ForWrite.
                    return new ExtensionDictionary((DBDictionary)ta.GetObject(extensionDictionary.GetAt(application), openMode));
                }
            }
        });

        /// <summary>
        /// Creates the applicationDictionary and sets it in the <paramref name="extensionDictionary"/>.For internal use only (within this servicess scope)
        /// </summary>
        private static DBDictionary CreateApplicationDictionary(DBDictionary extensionDictionary, string application, Transaction ta)
        {
            var applicationDictionary = new DBDictionary();
            // SetAt makes the extension dictionary its owner and gives it an id; after that it is
            // registered with the transaction.
            extensionDictionary.SetAt(application, applicationDictionary);
            ta.AddNewlyCreatedDBObject(applicationDictionary, true);
            return applicationDictionary;
        }


        /// <summary>
        /// Reads only the first value of the record. Booleans are converted because they are stored
        /// as integer values; other types must match the stored type exactly or the cast throws.
        /// </summary>
        public T Get<T>(string key)
        {
            if (_dbDictionary.Contains(key))
            {
                using (Xrecord r = (Xrecord)_dbDictionary.GetAt(key).GetObject(OpenMode.ForRead))
                {
                    object value = r.First().Value;
                    return typeof(T) == typeof(bool) ? (T)(object)Convert.ToBoolean(value) : (T)value;
                }
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns every value in the record, in stored order; an absent key gives an empty array.
        /// Booleans are converted as in Get.
        /// </summary>
        public T[] GetMany<T>(string key)
        {
            if (_dbDictionary.Contains(key))
            {
                using (Xrecord r = (Xrecord)_dbDictionary.GetAt(key).GetObject(OpenMode.ForRead))
                {
                    return r.Select(typedValue => typeof(T) == typeof(bool) ? (T)(object)Convert.ToBoolean(typedValue.Value) : (T)typedValue.Value).ToArray();
                }
            }
            else
            {
                return Array.Empty<T>();
            }
        }

        /// <summary>
        /// Values under an existing key are replaced, not appended. A new record needs a top
        /// transaction to register it, and the dictionary must be open for write.
        /// </summary>
        public void Set(string key, params TypedValue[] values)
        {
            if (_dbDictionary.Contains(key))
            {
                using (Xrecord r = (Xrecord)_dbDictionary.GetAt(key).GetObject(OpenMode.ForWrite))
                {
                    r.Data = new ResultBuffer(values);
                }
            }
            else
            {
                Xrecord r = new Xrecord
                {
                    Data = new ResultBuffer(values)
                };

                _dbDictionary.SetAt(key, r);
                _dbDictionary.Database.TransactionManager.TopTransaction.AddNewlyCreatedDBObject(r, true);
            }
        }

        public void Set(string key, params double[] values)
        {
            Set(key, values.Select(value => new TypedValue((int)DxfCode.Real, value)).ToArray());
        }

        public void Set(string key, params int[] values)
        {
            Set(key, values.Select(value => new TypedValue((int)DxfCode.Int32, value)).ToArray());
        }

        public void Set(string key, params long[] values)
        {
            Set(key, values.Select(value => new TypedValue((int)DxfCode.Int64, value)).ToArray());
        }

        public void Set(string key, params bool[] values)
        {
            Set(key, values.Select(value => new TypedValue((int)DxfCode.Bool, value)).ToArray());
        }

        public void Set(string key, params string[] values)
        {
            // Strings are stored with the extended data ASCII string code.
            Set(key, values.Select(value => new TypedValue((int)DxfCode.ExtendedDataAsciiString, value)).ToArray());
        }

        public void SetObjectId(string key, bool isHard, params ObjectId[] values)
        {
            // A hard pointer keeps the target object alive and follows it through copy; a soft
            // pointer does neither.
            DxfCode dxfCode = isHard ? DxfCode.HardPointerId : DxfCode.SoftPointerId;
            Set(key, values.Select(value => new TypedValue((int)dxfCode, value)).ToArray());
        }

        public void Dispose() => _dbDictionary.Dispose();
    }
}
