using System.Collections.Generic;
using System.IO;

/// <summary>
/// Map from file path to C_File kept between builds. A file counts as checked in the current pass
/// when its m_ChangeMark equals m_CurrentMark, and m_isChange then holds that pass's result.
/// </summary>
class C_FileSourceMap
{
    //********************************************************************************************
    //
    //********************************************************************************************
    int                                 m_CurrentMark;      //Set it to new changed mark
    /// <summary>
    /// SortedDictionary keys are compared ordinally and case-sensitively, so two spellings of one
    /// path are stored as two entries.
    /// </summary>
    SortedDictionary<string, C_File>    m_SrcFiles;         //Last time compile files list

    //==============================================================================================
    //==============================================================================================
    public C_FileSourceMap()
    {
        m_SrcFiles = new SortedDictionary<string, C_File>();
    }

    //==============================================================================================
    //==============================================================================================
    public void Clear()
    {
        // Guard only; the constructor always creates the map and nothing shown sets it back to
        // null.
        if (m_SrcFiles == null)
        {
            return;
        }
        m_SrcFiles.Clear();
    }

    //==============================================================================================
    //==============================================================================================
    public bool Add(string inFilePath, C_File inFile)
    {
        if (m_SrcFiles == null)
        {
            return false;
        }
        // An existing key is overwritten instead of passed to Add, which would throw on a
        // duplicate key.
        if(m_SrcFiles.ContainsKey(inFilePath) == true)
        {
            //Distinghuish between two files, filepath is same, but file name is different.
            //Sometimes filepath is same, but file name is same, this case is very special.
            if(inFile == m_SrcFiles[inFilePath])
            {
                return true;
            }
            else
            {
                m_SrcFiles[inFilePath] = inFile;
            }
        }
        else
        {
            m_SrcFiles.Add(inFilePath, inFile);
        }
        return true;
    }

    //==============================================================================================
    //==============================================================================================
    public bool Delete(string inFilePath)
    {
        if (m_SrcFiles == null)
        {
            return false;
        }
        if (m_SrcFiles.ContainsKey(inFilePath) == false)
        {
            return false;
        }
        // The ContainsKey check above means this only runs for a present key, so here Remove
        // returns true.
        return m_SrcFiles.Remove(inFilePath);
    }

    //==============================================================================================
    //==============================================================================================
    public int GetCurrentMark()
    {
        return m_CurrentMark;
    }
    //==============================================================================================
    //==============================================================================================
    public void SetCurrentMark(int inCurMark)
    {
        // Callers should set a mark different from every stored m_ChangeMark before a new pass;
        // otherwise isFileChanged returns the cached results from the last pass.
        m_CurrentMark = inCurMark;
    }
    //==============================================================================================
    //==============================================================================================
    public void SetCurrentMarkFile(string inFilePath, int inCurMark)
    {
        if (m_SrcFiles == null)
        {
            return;
        }
        if (m_SrcFiles.ContainsKey(inFilePath) == false)
        {
            return;
        }

        // Paths not in the map are ignored silently, so this cannot add an entry.
        m_SrcFiles[inFilePath].m_ChangeMark = inCurMark;
    }

    //==============================================================================================
    //Use interritance to calculate out whether C/H file is changed or not.
    //When file is included, file change status depend on sub file change status.
    //Using inheritance to calcaute the file changes status
    //==============================================================================================
    public bool isFileChanged(C_File inFile, bool isAdd)
    {
        //******************************************************************************************
        // Is this a new file?
        //******************************************************************************************
        if (m_SrcFiles.ContainsKey(inFile.m_PathName) == false)     //New C/Header File
        {
            // Includes not yet in the map are stored as changed in this pass. Known ones are
            // rechecked only to refresh their marks, because a new file counts as changed anyway.
            List<C_File> sIncludeFiles = new List<C_File>();
            
            // When Get_IncludeFiles fails, the file is still added and reported as changed.
            if (inFile.Get_IncludeFiles(ref sIncludeFiles, true) == true)
            {
                if(sIncludeFiles.Count > 0)
                {
                    foreach (C_File tmp in sIncludeFiles)
                    {
                        if (m_SrcFiles.ContainsKey(tmp.m_PathName) == false)
                        {
                            tmp.m_ChangeMark = m_CurrentMark;
                            tmp.m_isChange = true;
                            m_SrcFiles.Add(tmp.m_PathName, tmp);
                        }
                        else
                        {
                            isFileChanged(tmp, true);
                        }
                    }
                }
                
            }

            if (isAdd == true)
            {
                inFile.m_ChangeMark = m_CurrentMark;
                inFile.m_isChange = true;
                m_SrcFiles.Add(inFile.m_PathName, inFile);
            }
            return true;
        }
        // A file already visited in this pass returns its cached result. This also ends recursion
        // when includes form a cycle, as long as the file was stored with the current mark.
        if (m_SrcFiles[inFile.m_PathName].m_ChangeMark == m_CurrentMark)
        {                                                                   //This is traversed last step, don't need add again.
            if (m_SrcFiles[inFile.m_PathName].m_isChange == true)
            {
                return true;
            }
            return false;
        }
        else
        {
            //******************************************************************************************
            // Cpp/H files had been existed, it had two cases:
            // 1)This file not changed
            // 2)This file maybe have changed, but it's sub-file had changed.
            //******************************************************************************************
            if ((m_SrcFiles[inFile.m_PathName] != inFile) || (m_SrcFiles[inFile.m_PathName].m_ChangeMark == 0))
            { 
                //The files list had same file path, but file name is different.
                //Search whether this File include other files.
                // Marked as checked before its includes, so an include cycle that reaches it again ends.
                m_SrcFiles[inFile.m_PathName].m_ChangeMark = m_CurrentMark;
                m_SrcFiles[inFile.m_PathName].m_isChange = true;
                List<C_File> sIncludeFiles = new List<C_File>();
                if (inFile.Get_IncludeFiles(ref sIncludeFiles, true) == true)
                {
                    if (sIncludeFiles.Count > 0)
                    {
                        foreach (C_File tmp in sIncludeFiles)
                        {
                            if (m_SrcFiles.ContainsKey(tmp.m_PathName) == false)
                            {
                                tmp.m_ChangeMark = m_CurrentMark;
                                tmp.m_isChange = true;
                                m_SrcFiles.Add(tmp.m_PathName, tmp);
                            }
                            else
                            {
                                isFileChanged(tmp, true);
                            }
                        }
                    }
                }

                if (isAdd == true)
                {
                    inFile.m_ChangeMark = m_CurrentMark;
                    inFile.m_isChange = true;
                    // An indexer assignment is used here because the key already exists; Add would
                    // throw.
                    m_SrcFiles[inFile.m_PathName] = inFile;
                }
                return true;
            }

            //******************************************************************************************
            // Determine whether file is changed? Need to compare subfiles.
            //******************************************************************************************
            List<C_File> sSubFiles = new List<C_File>();
            // When the include list cannot be read, the file is reported as changed but its mark
            // is not updated, so it is checked again if reached later in the same pass.
            if (inFile.Get_IncludeFiles(ref sSubFiles, true) == false)
            {
                return true;
            }
            if(sSubFiles.Count == 0)
            {
                m_SrcFiles[inFile.m_PathName].m_ChangeMark = m_CurrentMark; //Mark this file as checked.
                m_SrcFiles[inFile.m_PathName].m_isChange = false;           //Current check this file is not changed.
                return false;
            }

            // Marked as checked before its includes, so an include cycle that reaches it again ends.
            m_SrcFiles[inFile.m_PathName].m_ChangeMark = m_CurrentMark;
            m_SrcFiles[inFile.m_PathName].m_isChange = false;
            bool isSubFileChanged = false;
            // The loop does not stop at the first change, so every include is visited and gets its
            // mark for this pass.
            foreach (C_File tmp in sSubFiles)
            {
                if (m_SrcFiles.ContainsKey(tmp.m_PathName) == false)
                {
                    tmp.m_ChangeMark = m_CurrentMark;   //Current check this file is changed.
                    tmp.m_isChange = true;              //Current check this file is changed.
                    m_SrcFiles.Add(tmp.m_PathName, tmp);

                    isSubFileChanged = true;
                }
                else if (isFileChanged(tmp, true) == true)
                {
                    isSubFileChanged = true;
                }
            }

            //Determine whether some file listed in file list.
            if (isSubFileChanged == true)
            {
                //This file status need change, because it's subfile had changed.
                if (isAdd == true)                              //Whether to add file into C/H file list.
                {
                    inFile.m_ChangeMark = m_CurrentMark;
                    inFile.m_isChange = true;
                    m_SrcFiles[inFile.m_PathName] = inFile;
                }
                return true;
            }

            // The stored entry, not inFile, is marked. Later lookups in this pass then hit the
            // cached-result branch.
            m_SrcFiles[inFile.m_PathName].m_ChangeMark = m_CurrentMark;     //Mark this file as checked.
            m_SrcFiles[inFile.m_PathName].m_isChange = false;               //Current check this file is not changed.
            return false;
        }
    }
}
