/*
 * Parses single lines of GCC-style compiler and linker output into a file name, a line number, a
 * message and a severity. Output_ParseString_Compile handles lines of the form
 * "file:line[:column]: error|warning: text". Output_ParseString_Link handles undefined-reference,
 * multiple-definition and file-not-recognized lines. Both return false for a line they do not
 * recognise, and Window_ErrorList uses that result to skip lines that are not diagnostics.
 */
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.VCProjectEngine;
using System;
using Task = System.Threading.Tasks.Task;

class GCC_Build
{
    //********************************************************************************************
    //Generation Commands
    //********************************************************************************************
    public enum E_ErrorType
    {
        /// <summary>
        /// Window_ErrorList turns Err_Type_Error into an error entry and every other value into a
        /// warning entry.
        /// </summary>
        Err_Type_None           = 0,
        Err_Type_Error          = 1,
        Err_Type_Warning        = 2,
    };

    //==============================================================================================
    //Process compile output, demo as below.
    //=
    //filename:lineno:charpos:功能描述
    //=
    //filename:88: warning: 'Wait_Ready_Output' defined but not used
    //=
    //../source/Main.cpp:71:36: error: expected expression
    //../source/Main.cpp:79:60: error: no matching function for call to 'Wait_Ready_Output(float&)'
    //==============================================================================================
    public static bool Output_ParseString_Compile(string sLine, ref string outFile, ref uint outLine, 
                                                   ref string outText, ref E_ErrorType outErrType)
    {
        outErrType = E_ErrorType.Err_Type_None;
        // "error:" is searched for before "warning:", so a line that contains both is reported as
        // an error.
        int sIndex = sLine.IndexOf("error:");
        if (sIndex < 0)
        {
            sIndex = sLine.IndexOf("warning:");
            if (sIndex < 0)
            {
                return false;
            }
            outErrType = E_ErrorType.Err_Type_Warning;
        }
        else
        {
            outErrType = E_ErrorType.Err_Type_Error;
        }


        //******************************************************************************************
        //Determine error line number. A drive letter, C:\..., is part of the file name.
        //******************************************************************************************
        sIndex = sLine.IndexOf(':', (sLine.Length > 2 && sLine[1] == ':' && Char.IsLetter(sLine[0])) ? 2 : 0);
        if (sIndex < 0)
        {
            return false;
        }
        // For "C:\src\Main.cpp:71:36: error: x" the colon search starts at index 2 and skips the
        // drive colon, so outFile is "C:\src\Main.cpp". For "../source/Main.cpp:71:36: ..." the
        // search starts at 0.
        outFile = sLine.Substring(0, sIndex);

        int sLinePos = sIndex + 1;
        sIndex = sLine.IndexOf(':', sLinePos);
        if (sIndex < 0)
        {
            return false;
        }
        // The text between the first and second colon is the line number, "71" in the example
        // above.
        string sLineNo = sLine.Substring(sLinePos, sIndex - sLinePos);
        // A line whose second field is not a number, such as "cc1plus: error: ...", names no file.
        if (UInt32.TryParse(sLineNo, out outLine) == false)
        {
            return false;
        }

        
        //******************************************************************************************
        //Determine error and warnning prompt string, after the column when there is one.
        //******************************************************************************************
        sLinePos = sIndex + 1;
        sIndex = sLine.IndexOf(':', sLinePos);
        // If the third field parses as a number, it is the column and is skipped. For
        // "filename:88: warning: ..." the third field is " warning", so the text starts right
        // after the line number.
        if (sIndex >= 0 && UInt32.TryParse(sLine.Substring(sLinePos, sIndex - sLinePos), out _) == true)
        {
            sLinePos = sIndex + 1;
        }
        // The text begins with a space followed by the message.
        outText = sLine.Substring(sLinePos);
        
        // The message keeps its severity word, so for "../source/Main.cpp:71:36: error: expected
        // expression" outText is " error: expected expression".
        return true;
    }
    //==============================================================================================
    //Process Link output, demo as below.
    //
    ///usr/bin/ld: sg1.o: in function `main':
    //sg1.cpp:(.text+0x4c): undefined reference to `ExternalSend()'
    //collect2: error: ld returned 1 exit status
    //
    //ld: main.o: in function `Wait_a_Bit':
    ///mnt/c/Projects/app/../source/Main.h:68: undefined reference to `Wait_Ready_Output'
    //==============================================================================================
    public static bool Output_ParseString_Link(string sLine, ref string outFile, ref uint outLine,
                                                   ref string outText, ref E_ErrorType outErrType)
    {
        outLine = 0;
        outErrType = E_ErrorType.Err_Type_None;
        // Keywords are searched for in a lowercase copy, and the indexes found there are used to
        // cut substrings from the original line.
        string sLineLower = sLine.ToLower();


        //******************************************************************************************
        //Process Undefined
        //******************************************************************************************
        int sIndex = sLineLower.IndexOf("undefined");
        if (sIndex >= 0)
        {
            outErrType = E_ErrorType.Err_Type_Error;
            outText = sLine;

            // The two colons before "undefined" bound the line number. For
            // "/mnt/c/Projects/app/../source/Main.h:68: undefined reference to
            // `Wait_Ready_Output'" they give outFile "/mnt/c/Projects/app/../source/Main.h" and
            // outLine 68.
            int sLastBlankPos = sLine.LastIndexOf(':', sIndex);
            if(sLastBlankPos < 0)
            {
                // With fewer than two such colons, the whole line is still reported as an error,
                // with no file or line number.
                return true;
            }
            int sLastBlankPos2 = sLine.LastIndexOf(':', sLastBlankPos - 1);
            if (sLastBlankPos2 < 0)
            {
                return true;
            }

            outFile = sLine.Substring(0, sLastBlankPos2);
            try
            {
                string sLineNo = sLine.Substring(sLastBlankPos2 + 1, sLastBlankPos - sLastBlankPos2 - 1);
                // For "sg1.cpp:(.text+0x4c): undefined reference ..." the field "(.text+0x4c)"
                // does not parse. outLine falls back to 0 while outFile is "sg1.cpp".
                outLine = UInt32.Parse(sLineNo);
            }
            catch (Exception)
            {
                outLine = 0;
            }
            outText = sLine.Substring(sIndex);
            return true;
        }


        //******************************************************************************************
        //Process multiple
        //******************************************************************************************
        sIndex = sLineLower.IndexOf("multiple");
        if(sIndex >= 0)
        {
            outErrType = E_ErrorType.Err_Type_Error;
            outText = sLine;

            int sLastBlankPos = sLine.LastIndexOf(':', sIndex);
            if (sLastBlankPos < 0)
            {
                return true;
            }

            // Everything before the last colon that precedes the keyword becomes outFile. No line
            // number is read here, so outLine stays 0.
            outFile = sLine.Substring(0, sLastBlankPos);
            outText = sLine.Substring(sIndex);
            return true;
        }


        //******************************************************************************************
        //Process file not recognized
        //******************************************************************************************
        sIndex = sLineLower.IndexOf("file not recognized");
        if (sIndex >= 0)
        {
            outErrType = E_ErrorType.Err_Type_Error;
            outText = sLine;
            int sLastBlankPos = sLine.LastIndexOf(':', sIndex);
            if (sLastBlankPos < 0)
            {
                return true;
            }

            outFile = sLine.Substring(0, sLastBlankPos);
            outText = sLine.Substring(sIndex);
            return true;
        }

        // A line such as "collect2: error: ld returned 1 exit status" matches none of the three
        // keywords, so it returns false.
        return false;
    }
}
