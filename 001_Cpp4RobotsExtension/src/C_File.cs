using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// One C/C++ source, header or resource file of the solution, as Build compares it between passes.
/// Two C_File are equal when their name, path, size and content hash are equal.
/// </summary>
class C_File
{
    //********************************************************************************************
    //
    //********************************************************************************************
    public enum E_FileType
    {
        FileType_None   = 0,
        FileType_c      = 1,
        FileType_cpp    = 2,
        FileType_h      = 3,
        FileType_rsf    = 4,
        FileType_rgf    = 5,
    };

    public static string    m_SolutionDir   = null;     //Solution directory, null until it is set.

    public string           m_Name;                     //File name, main.cpp
    public string           m_PathName;                 //Full path of file
    public E_FileType       m_Type;
    public long             m_Size;
    public string           m_Hash;                     //Hash of file content
    public int              m_ChangeMark;               //Mark of the pass that checked this file
    public bool             m_isChange;                 //Whether file changed in that pass

    //***********************************************************************************
    //Get file type by file extension, ignoring case.
    //***********************************************************************************
    public static E_FileType Get_FileType(string inName)
    {
        // Path.GetExtension gives an empty string for a name with no extension, so such a name is
        // FileType_None. ToLower makes "MAIN.CPP" a cpp file. A null name throws here.
        switch (Path.GetExtension(inName).ToLower())
        {
            case ".c"   : return E_FileType.FileType_c;
            case ".cpp" : return E_FileType.FileType_cpp;
            case ".h"   : return E_FileType.FileType_h;
            case ".rsf" : return E_FileType.FileType_rsf;
            case ".rgf" : return E_FileType.FileType_rgf;
        }
        return E_FileType.FileType_None;
    }

    public bool isSource()
    {
        return (m_Type == E_FileType.FileType_c) || (m_Type == E_FileType.FileType_cpp);
    }

    public bool isHeader()
    {
        return m_Type == E_FileType.FileType_h;
    }

    //***********************************************************************************
    //Set hash value of file content.
    //***********************************************************************************
    public void Set_Hash()
    {
        using (MD5 sMD5 = MD5.Create())
        {
            // BitConverter.ToString gives upper-case hex pairs joined by '-', which is 47
            // characters for the 16-byte MD5. operator == compares this string. A file that can't
            // be read throws out of this method.
            m_Hash = BitConverter.ToString(sMD5.ComputeHash(File.ReadAllBytes(m_PathName)));
        }
    }

    //***********************************************************************************
    //Get files named by #include "..." lines of this file, which are found under solution directory.
    //isRecursive: also the files that those files include. This file and a file already in outFiles
    //are not added again, so files that include each other end.
    //***********************************************************************************
    public bool Get_IncludeFiles(ref List<C_File> outFiles, bool isRecursive)
    {
        return Get_IncludeFiles(ref outFiles, isRecursive, m_PathName);
    }

    /// <summary>
    /// inRootPath stays the path of the file the search began from, so that file is never added,
    /// even when an included file includes it back.
    /// </summary>
    private bool Get_IncludeFiles(ref List<C_File> outFiles, bool isRecursive, string inRootPath)
    {
        string[] sLines;
        try
        {
            // Only a failed read of this file gives false. The recursive call below does not check
            // its result.
            sLines = File.ReadAllLines(m_PathName);
        }
        catch (Exception)
        {
            return false;
        }

        foreach (string tmp in sLines)
        {
            string sLine = tmp.Trim();
            if (sLine.StartsWith("#") == false)
            {
                continue;
            }
            sLine = sLine.Substring(1).TrimStart();
            if (sLine.StartsWith("include") == false)
            {
                continue;
            }
            // Only the quoted form is taken. #include <...> has no '"' and is skipped, and so is a
            // line with a single '"'.
            int sStart = sLine.IndexOf('"');
            int sEnd = (sStart < 0) ? -1 : sLine.IndexOf('"', sStart + 1);
            if (sEnd < 0)
            {
                continue;
            }

            C_File sFile = new C_File();
            sFile.m_Name = Path.GetFileName(sLine.Substring(sStart + 1, sEnd - sStart - 1).Replace('\\', '/'));
            // The out call fills m_PathName before the two comparisons read it.
            if (C_Utils_Directory.isFileBelongToSolution(sFile.m_Name, out sFile.m_PathName) == false
                || sFile.m_PathName == inRootPath || outFiles.Exists(f => f.m_PathName == sFile.m_PathName) == true)
            {
                continue;
            }
            sFile.m_Type = Get_FileType(sFile.m_Name);
            sFile.m_Size = new FileInfo(sFile.m_PathName).Length;
            sFile.Set_Hash();
            // The file is added before recursing, so a file reached again through a cycle is found
            // by Exists and skipped.
            outFiles.Add(sFile);
            if (isRecursive == true)
            {
                sFile.Get_IncludeFiles(ref outFiles, true, inRootPath);
            }
        }
        return true;
    }

    //***********************************************************************************
    //Equality: name, path, size and hash are same.
    //***********************************************************************************
    public static bool operator ==(C_File inFile1, C_File inFile2)
    {
        // ReferenceEquals is needed because == here would call this operator again. Two nulls are
        // equal.
        if (ReferenceEquals(inFile1, inFile2) == true)
        {
            return true;
        }
        if (ReferenceEquals(inFile1, null) == true || ReferenceEquals(inFile2, null) == true)
        {
            return false;
        }
        return inFile1.m_Name == inFile2.m_Name && inFile1.m_PathName == inFile2.m_PathName
            && inFile1.m_Size == inFile2.m_Size && inFile1.m_Hash == inFile2.m_Hash;
    }

    public static bool operator !=(C_File inFile1, C_File inFile2)
    {
        return !(inFile1 == inFile2);
    }

    public override bool Equals(object inObj)
    {
        return this == (inObj as C_File);
    }

    public override int GetHashCode()
    {
        // Only the path is hashed, so equal files hash alike. A null path does not throw.
        return (m_PathName ?? string.Empty).GetHashCode();
    }
}
