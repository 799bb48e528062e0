/*
 * Two small string helpers. One checks that every character of a string equals a given character.
 * The other wraps String.Split and always reports success.
 */
using System;

class C_Utils_String
{
    //***********************************************************************************
    //Detemine whether string only include one characther.
    //***********************************************************************************
    public static bool isContains_OneCharacter(string inString, char inCharacter)
    {
        //***********************************************
        //For each loop check whether every character is inCharacter
        //***********************************************
        foreach (char tmp in inString)
        {
            if (tmp != inCharacter)
            {
                return false;
            }
        }
        // An empty string has no differing character, so it returns true.
        return true;
    }

    //************************************************************************************
    //Split funcion
    //************************************************************************************
    public static bool Split(string inString, char inSeparator, out string[] outStrings)
    {
        // Adjacent separators give empty entries, so "a;;b" splits into three strings with an
        // empty middle one.
        outStrings = inString.Split(inSeparator);
        return true;
    }
}
