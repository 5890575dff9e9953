/*
 * Picks a free name for a file whose name is already taken by a file in a destination folder, and
 * writes a name into a transmission's destination path. FindNewName produces the name, and
 * RenameDestinationFile applies a given name.
 */
namespace FTP.Data
{
    using System;
    
    public class ConflictNameGenerator
    {
        /// <summary>
        /// Returns null when no file child of the folder has the same name, so a non-null result
        /// means there was a conflict. Folders with that name are ignored.
        /// </summary>
        public static String FindNewName(FSFile file, FSFolder destinationFolder)
        {
            // Find file with same name in destination folder
            Boolean fileExists = false;
            foreach (FSElement childElement in destinationFolder.Childs)
            {
                if (childElement is FSFile && childElement.Name == file.Name)
                {
                    fileExists = true;
                    break;
                }   
            }

            // Find new available name
            String newName = null;
            if (fileExists)
            {
                // Numbering starts at 2, so the first candidate is the stem, " (2)" and the
                // extension part, then " (3)", until no file child matches.
                int fileNumber = 2;
                String newNameCandidate = file.Name;
                while (newName == null)
                {
                    newNameCandidate = String.Format(
                        "{0} ({1}){2}", Utils.GetFileNameWithoutExtension(file.Name), fileNumber,
                        Utils.GetExtension(file.Name));
                    Boolean existCandidate = true;
                    foreach (FSElement childElement in destinationFolder.Childs)
                    {
                        if (childElement is FSFile && childElement.Name == newNameCandidate)
                        {
                            // False here means the candidate is already taken. The scan goes on
                            // without breaking.
                            existCandidate = false;
                        }
                    }
                    if (existCandidate)
                    {
                        newName = newNameCandidate;
                    }
                    
                    fileNumber++;
                }
            }

            return newName;
        }

        /// <summary>
        /// Writes newName into the transmission's destination path element, keeping its FolderPath.
        /// </summary>
        public static void RenameDestinationFile(FileTransmission fileTransmission, String newName)
        {
            Connector destinationConnection = fileTransmission.DestinationConnection;
            FSElement destinationPath = fileTransmission.DestinationPath;
            // Both FullPath and Name are set so they stay consistent; a file's FolderPath already
            // ends with the destination connection's separator.
            destinationPath.FullPath = destinationPath.FolderPath + newName;
            destinationPath.Name = newName;
        }
    }
}
