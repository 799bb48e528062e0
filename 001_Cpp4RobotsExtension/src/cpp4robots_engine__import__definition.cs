/// <summary>
/// delegate : Callback_Engine
/// </summary>
public delegate void Callback_Engine(int inCallbackType);

/// <summary>
/// Class : Constant_CallbackType
/// </summary>
internal static class Constant_CallbackType
{
    /// <summary>
    /// Values the engine passes to Callback_Engine to report a LegoEV3 connect or disconnect.
    /// </summary>
    public const int E_CallbackType_None                                = 0;

    public const int E_CallbackType_Device_LegoEV3_Connect              = 1;
    public const int E_CallbackType_Device_LegoEV3_Disconnect           = 2;
}

/// <summary>
/// Class : Constant_CommandID
/// </summary>
internal static class Constant_CommandID
{
    /// <summary>
    /// Each ID is paired with the CommandSet GUID in Set_CmdHandler_LegoEV3, and it has to match
    /// the command table in the menu resource for the command to appear.
    /// </summary>
    public const int CMD_ID_EV3Connect                  = 0x0100;
    public const int CMD_ID_EV3Disconnect               = 0x0101;

    public const int CMD_ID_EV3CompileOne               = 0x0102;
    public const int CMD_ID_EV3Build                    = 0x0103;
    public const int CMD_ID_EV3DownloadApp              = 0x0104;
    public const int CMD_ID_EV3RunApp                   = 0x0105;
    public const int CMD_ID_EV3StopApp                  = 0x0106;
    public const int CMD_ID_EV3DeleteApp                = 0x0107;
    public const int CMD_ID_EV3DlgFileExplorer          = 0x0108;
    public const int CMD_ID_EV3Settings                 = 0x0109;
    public const int CMD_ID_EV3Doc                      = 0x010A;
    public const int CMD_ID_EV3CompileOne_SolutionMenu  = 0x010B;
    /// <summary>
    /// Rebuild is placed after the Solution-menu command, so the IDs do not follow the menu order.
    /// </summary>
    public const int CMD_ID_EV3Rebuild                  = 0x010C;
}

/// <summary>
/// Class : Constant_Directory_IncludeHeader
/// </summary>
internal static class Constant_Directory_IncludeHeader
{
    /// <summary>
    /// The same relative include path, written once with each separator style.
    /// </summary>
    public const string IncludeHeader_LegoEV3_1 = "targetdevice\\lego\\ev3\\api\\include";
    public const string IncludeHeader_LegoEV3_2 = "targetdevice/lego/ev3/api/include";
}

/// <summary>
/// Class : Constant_ProgressType
/// </summary>
internal static class Constant_ProgressType
{
    /// <summary>
    /// Values for the inProgressType argument of Exp_GetProgress.
    /// </summary>
    public const int E_ProgressType_None        = 0;

    public const int E_ProgressType_Download   = 1;
    public const int E_ProgressType_Upload      = 2;
}

/// <summary>
/// Class : Constant_TargetDeviceType
/// </summary>
internal static class Constant_TargetDeviceType
{
    /// <summary>
    /// Values for the inTargetDeviceType argument of the engine calls.
    /// </summary>
    public const int E_TargetDeviceType_None        = 0;

    public const int E_TargetDeviceType_LegoEV3     = 1;
}
