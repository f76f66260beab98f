/*
 * Reads and writes Welmeno settings as string custom properties of the active document. The
 * property table is edited on a builder copy, and the copy is then assigned back to the database.
 * GetAllWelmenoProperties reads the language, grid and creator keys. It writes a default for any
 * key that is missing and returns the three values together.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welmeno.Model.Common;

namespace Welmeno.Model.Common
{
    /// <summary>
    /// Keeps the Welmeno settings as custom properties in the active drawing's summary info, so
    /// they are saved with the drawing.
    /// </summary>
    public static class CustomDrawingProperties
    {
        
        /// <summary>
        /// These strings are the custom property keys stored in the drawing.
        /// </summary>
        public const string LanguageName = "WelmenoLanguage";
        public const string GridName = "WelmenoCartographicprojectionsystem";
        public const string CreatorName = "WelmenoCreator";
        

        // Method to retrieve a custom property from KeyValuePairs
        public static string GetCustomProperty(string key)
        {
            // The builder is a copy of the summary info and is only read here.
            DatabaseSummaryInfoBuilder summaryInfoBuilder = new DatabaseSummaryInfoBuilder(Application.DocumentManager.MdiActiveDocument.Database.SummaryInfo);
            IDictionary custom = summaryInfoBuilder.CustomPropertyTable;

            // GetAllWelmenoProperties treats a null result as a missing property; a value that is
            // not a string makes this cast throw.
            return (string)custom[key];

        }

        // Method to set a custom property in KeyValuePairs
        public static  void SetCustomProperty(string key, string value)
        {
            // Any failure, for example with no active document, is swallowed and leaves the
            // properties unchanged.
            try
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                DatabaseSummaryInfoBuilder summaryInfoBuilder = new DatabaseSummaryInfoBuilder(db.SummaryInfo);

                

                IDictionary custom = summaryInfoBuilder.CustomPropertyTable;
                // The key is updated in place when present, so Add is never called for a key that
                // already exists.
                if (custom.Contains(key))
                {
                    custom[key] = value;
                }
                else
                {
                    custom.Add(key, value);
                }

                // Edits to the builder's table only reach the drawing once the rebuilt summary
                // info is assigned back here.
                db.SummaryInfo = summaryInfoBuilder.ToDatabaseSummaryInfo();
            }
            catch { }

            

        }
        /// <summary>
        /// Returns every custom property of the drawing, not only the Welmeno keys; each value is
        /// cast to string.
        /// </summary>
        public static Dictionary<string, string> GetCustomProperties()
        {
            Database db;
            db = Application.DocumentManager.MdiActiveDocument.Database;

            var dictionary = new Dictionary<string, string>();
            IDictionaryEnumerator dictionaryEnumerator = db.SummaryInfo.CustomProperties;
            
            while (dictionaryEnumerator.MoveNext())
            {
                // Retrieve the current entry's key and value
                DictionaryEntry currentEntry = dictionaryEnumerator.Entry;

                // Add key-value pair to the dictionary
                dictionary.Add((string)currentEntry.Key, (string)currentEntry.Value);
            }   
            return dictionary;
        }

        /// <summary>
        /// Overwrites all three keys with their defaults, whether or not they were already set.
        /// </summary>
        public static void SetAllProperties()
        {
            SetCustomProperty(LanguageName, "DEUTSCH");
            SetCustomProperty(GridName, "SwissGrid");
            SetCustomProperty(CreatorName, "Civil3D");
        }


        /// <summary>
        /// For a drawing with none of the keys, this returns ("DEUTSCH", "SwissGrid", "Civil3D")
        /// and writes those three values into the drawing, so the next call reads them back.
        /// </summary>
        public static WelmenoDrawingProperties GetAllWelmenoProperties()
        {
            string Language = GetCustomProperty(LanguageName);
            if (Language is null)
            {
                Language = "DEUTSCH";
                SetCustomProperty(LanguageName, Language);
            }
            string Grid = GetCustomProperty(GridName);
            if (Grid is null)
            {
                Grid = "SwissGrid";
                SetCustomProperty(GridName, Grid);
            }
            string Creator = GetCustomProperty(CreatorName);
            if (Creator is null)
            {
                Creator = "Civil3D";
                SetCustomProperty(CreatorName, Creator);
            }


            return new WelmenoDrawingProperties(Language, Grid, Creator);

        }
    }

    
}
