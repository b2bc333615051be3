/*
 * Copies a directory's files into a destination that is first wiped, and can recurse into
 * subfolders, so the result mirrors the source instead of merging with older content. Each
 * recursive call repeats the wipe for its own subfolder, and a missing source throws before
 * anything is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SydaVio.Helpers {
    public class FSHelper {
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs){
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            
            if (!dir.Exists){
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // The subfolder list is read before the destination is touched, and it is only used
            // when copySubDirs is true.
            DirectoryInfo[] dirs = dir.GetDirectories();
            
            // An existing destination is deleted with everything in it, so stale files from an
            // earlier copy never survive.
            if (Directory.Exists(destDirName)){
                Directory.Delete(destDirName, true);
            }
            
            if (!Directory.Exists(destDirName)){
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files){
                string temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is false, but no clash can occur because the destination was just
                // recreated empty.
                file.CopyTo(temppath, false);
            }
            
            if (copySubDirs){
                foreach (DirectoryInfo subdir in dirs){
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
