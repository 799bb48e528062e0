static class Constant_TargetExt
{
    // Targets in LEGO EV3
    public const string TargetExt_LegoEV3 = "lego_ev3";

    // Check if project is EV3 project
    public static bool isProject_Cpp4Robots (string inTargetExt) {
        // ToLower makes the match case-insensitive, so "LEGO_EV3" also counts; a null argument
        // throws.
        if (inTargetExt.ToLower () == TargetExt_LegoEV3)
            return (true);

        return (false);
    }
}
