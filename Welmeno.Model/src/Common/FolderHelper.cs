/*
 * Files an alignment under a project folder inside the rail alignment root folder, within the
 * caller's transaction. The project name is first cleaned of characters such as '/' and ':'. The
 * folder with that name is then reused if the root holds one, or created otherwise.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System.Linq;
using System.Text;

namespace Welmeno.Model.Common
{
    public class FolderHelper
    {
        /// <summary>
        /// A null alignment id does nothing; a null ProjectName throws inside
        /// RemoveSpecialCharacters.
        /// </summary>
        public static void AddAlignmentToFolder(ObjectId alignmentId, string ProjectName, Transaction ta)
        {
            if (alignmentId.IsNull)
                return;
            
            ProjectName = RemoveSpecialCharacters(ProjectName);
            
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            // The root folder is always the one for rail alignments.
            ObjectId rootfolderId = FolderUtil.GetAlignmentRootFolder(AlignmentType.Rail, db);

            Folder projectFolder = GetOrCreateFolder(ta, rootfolderId, ProjectName);
            projectFolder.AddEntity(alignmentId);

        }
       
        
        /// <summary>
        /// The root is opened for write because CreateFolder may add a folder to it.
        /// </summary>
        private static Folder GetOrCreateFolder(Transaction tr, ObjectId rootFolderId, string folderName)
        {
            

            Folder rootFolder = (Folder)tr.GetObject(rootFolderId, OpenMode.ForWrite);
            ObjectId folderId = ObjectId.Null;
            


            // Try to find the folder
            folderId = rootFolder.GetFolder(folderName);

           

            // If folder not found, create it
            if (folderId == ObjectId.Null)
            {
                // CreateFolder is reached only when GetFolder returned ObjectId.Null for this
                // name.
                folderId = rootFolder.CreateFolder(folderName);
            }

            return (Folder)tr.GetObject(folderId, OpenMode.ForWrite);
        }

        /// <summary>
        /// Each listed character becomes one '-', so the length is kept; "A/B:C" becomes "A-B-C".
        /// The curly quotes “ and ‘ are replaced, while straight quotes are kept.
        /// </summary>
        public static string RemoveSpecialCharacters(string Name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in Name)
            {
                bool isSpecial = false;
                // Check for special characters
                switch (c)
                {
                    case '<':
                    case '>':
                    case ':':
                    case '/':
                    case '\\':
                    case '+':
                    case '“':
                    case ';':
                    case '=':
                    case '|':
                    case ',':
                    case '*':
                    case '?':
                    case '‘':
                        // Handle special character
                        isSpecial = true;
                        break;
                    default:
                        // Keep normal characters as they are
                        sb.Append(c);
                        break;
                }

                if (isSpecial)
                    sb.Append("-");
            }

            return sb.ToString();
        }

    }


}
