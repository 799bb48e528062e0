/*
 * Static file-system helpers. One empties or removes a directory tree. One appends the paths of
 * the files under a directory to a list the caller owns. One looks up a bare file name under the
 * solution directory held in C_File.m_SolutionDir. That lookup keeps the recursive file listing in
 * a static array, so repeated lookups skip the directory scan. Clear_FileInfo_SolutionDir drops
 * the array, and the next lookup scans the solution directory again.
 */
using System;
using System.Collections.Generic;
using System.IO;

class C_Utils_Directory
{
    private static FileInfo[]       m_FileInfo_SolutionDir      = null;

    //***********************************************************************************
    //Delete all contents under specified directory.
    //inRootDir: specified root directory, E:\\XXXX
    //***********************************************************************************
    public static bool Delete_Directory(string inRootDir, bool isDeleteRootDir)
    {
        // With isDeleteRootDir true, the root itself is removed with everything under it.
        // Otherwise only its files and subdirectories are deleted and the empty root stays.
        if(isDeleteRootDir == true)
        {
            Directory.Delete(inRootDir, true);    //False is only delete empty directory.
            return true;
        }
        foreach (string tmp in Directory.GetFiles(inRootDir))
        {
            File.Delete(tmp);
        }
        foreach (string tmp in Directory.GetDirectories(inRootDir))
        {
            Directory.Delete(tmp, true);
        }
        return true;
    }

    //***********************************************************************************
    //Get path all files, next code cloud meet this error:
    //succObj = false;
    //outFiles = Directory.GetFiles(@inStartDir, "*.*", inOption);
    //inStartDir = Some invalid code.
    //***********************************************************************************
    public static bool Get_AllFiles(string inStartDir, ref List<string> outFiles, SearchOption inOption)
    {
        if(string.IsNullOrEmpty(inStartDir) == true)
        {
            return false;
        }

        DirectoryInfo sStartDir = new DirectoryInfo(inStartDir);   
        foreach (FileInfo tmp in sStartDir.GetFiles("*", inOption))
        {
            // Paths are appended to the list, so entries that were already in outFiles are kept.
            outFiles.Add(tmp.FullName);
        }

        return true;
    }

    //***********************************************************************************
    //Clear cached files list of solution directory.
    //***********************************************************************************
    public static void Clear_FileInfo_SolutionDir()
    {
        m_FileInfo_SolutionDir = null;
    }

    //***********************************************************************************
    //Determine whether file name is found under solution directory.
    //outFileNamePath: full path of found file.
    //***********************************************************************************
    public static bool isFileBelongToSolution(string inFileName, out string outFileNamePath)
    {
        outFileNamePath = string.Empty;
        if (string.IsNullOrEmpty(C_File.m_SolutionDir) == true)
        {
            return false;
        }

        DirectoryInfo sSolutionDir = new DirectoryInfo(C_File.m_SolutionDir);
        // An empty cached listing counts as no cache, so a solution directory with no files is
        // scanned again on every call.
        if (m_FileInfo_SolutionDir == null || m_FileInfo_SolutionDir.Length == 0)
        {
            try
            {
                // If the scan throws, the cache is left as it was and the lookup reports that the
                // file was not found.
                m_FileInfo_SolutionDir = sSolutionDir.GetFiles("*", SearchOption.AllDirectories);
            }
            catch (Exception)
            {
                return false;
            }
        }

        if (m_FileInfo_SolutionDir.Length != 0)
        {
            foreach (FileInfo tmp in m_FileInfo_SolutionDir)
            {
                // Only the bare name is compared, and == compares case-sensitively. The first
                // match in scan order wins, even when several directories hold a file of that
                // name.
                if (tmp.Name == inFileName)
                {
                    outFileNamePath = tmp.FullName;
                    return true;
                }
            }
        }
        return false;
    }
}
