static class Constant_Error
{
	// GENERAL
	public const int ERR_OK = 0;
	/// <summary>
	/// Positive values are warnings, not failures; only zero and this value count as success.
	/// </summary>
	public const int ERR_OK_NOT_SDCARD = 1;          // Warning, SD card not exist
	public const int ERR_GENERAL = -1;               // General error


	// COMMON ERRORS
	public const int ERR_DEVICENOTOPEN = -100;       // Target device (via USB or BT) is not opened
	public const int ERR_UNKNOWNDEVICE = -101;       // Error because target device (via USB or BT) is unknown
	public const int ERR_DEVICECLOSED = -102;        // Error during closing target device (via USB or BT)
	public const int ERR_OUTPUTFILE_NOTEXIST = -200; // Output file not exist


	// COMMAND FUNCTIONS
	public const int ERR_CMD_RUNAPP_FAILED = -300;
	public const int ERR_CMD_DELETEAPP_FAILED = -301;
	public const int ERR_CMD_UPLOADFILE_FAILED = -302;
	public const int ERR_CMD_LISTFILES_FAILED = -303;
	public const int ERR_CMD_MEMORYMGR_FAILED = -304;
	public const int ERR_CMD_RUNFILE_FAILED = -305;
	public const int ERR_CMD_DELETEFILES_FAILED = -306;
	public const int ERR_CMD_STOPAPP_FAILED = -307;

	// FOR C#
	public const int ERR_JAVAINSTALLED = -500;       // Error with Java installation

	// FOR RUNTIME & COMPILE ROBOT PROGRAM
	public const int ERR_COMPILE_DIR = -600;         // Not is prepared directory for compile
	public const int ERR_COMPILE_PROCESS = -601;     // Error during compilation process
	public const int ERR_LINK_PROCESS = -701;        // Error during linking process


	// EV3 DLG
	public const int ERR_DLG_FILEEXPLORER_FAILED = -800;     // Dialog File Explorer failed
	public const int ERR_DLG_EV3SETTINGS_FAILED = -810;      // Dialog EV3 Settings failed
	public const int ERR_DLG_BTDEVICES_FAILED = -820;        // Dialog Bluetooth Devices failed
	public const int ERR_DLG_BTDEVICES_OPENED = -821;        // Dialog Bluetooth Devices failed, because device is already opened


	/// <summary>
	/// Returns the message for one of the codes above; keep a case here in step with each constant
	/// added.
	/// </summary>
	public static string GetErrorText(int inErrCode)
	{
		// Any code with no case below falls through and comes back as an empty string, so callers
		// get no text rather than an exception for unmapped codes.
		string errText = string.Empty;

		switch (inErrCode)
		{
			// GENERAL
			case ERR_OK                 : errText = "OK"; break;
			case ERR_OK_NOT_SDCARD      : errText = "Warning, SD card is not present"; break;
			case ERR_GENERAL            : errText = "General error"; break;

			// COMMON ERRORS
			case ERR_DEVICENOTOPEN      : errText = "Target device is not opened"; break;
			case ERR_UNKNOWNDEVICE      : errText = "Unknown target device"; break;
			case ERR_DEVICECLOSED       : errText = "Error during closing target device"; break;
			case ERR_OUTPUTFILE_NOTEXIST: errText = "Output file not exist"; break;	

			// COMMAND FUNCTIONS
			case ERR_CMD_RUNAPP_FAILED      : errText = "Command Run Application failed"; break;
			case ERR_CMD_DELETEAPP_FAILED   : errText = "Command Delete Application failed"; break;
			case ERR_CMD_UPLOADFILE_FAILED  : errText = "Command Upload File failed"; break;
			case ERR_CMD_LISTFILES_FAILED   : errText = "Command List Files failed"; break;
			case ERR_CMD_MEMORYMGR_FAILED   : errText = "Command Memory Management failed"; break;
			case ERR_CMD_RUNFILE_FAILED     : errText = "Command Run File failed"; break;
			case ERR_CMD_DELETEFILES_FAILED : errText = "Command Delete Files failed"; break;
			case ERR_CMD_STOPAPP_FAILED     : errText = "Command Stop Application failed"; break;

			// FOR RUNTIME & COMPILE ROBOT PROGRAM
			case ERR_JAVAINSTALLED    : errText = "Error with Java installation"; break;
			case ERR_COMPILE_DIR      : errText = "Not is prepared directory for compile"; break;
			case ERR_COMPILE_PROCESS  : errText = "Error during compilation process"; break;
			case ERR_LINK_PROCESS     : errText = "Error during linking process"; break;

			// EV3 DLG
			case ERR_DLG_FILEEXPLORER_FAILED : errText = "Dialog File Explorer failed"; break;
			case ERR_DLG_EV3SETTINGS_FAILED  : errText = "Dialog EV3 Settings failed"; break;
			case ERR_DLG_BTDEVICES_FAILED    : errText = "Dialog Bluetooth Devices failed"; break;
			case ERR_DLG_BTDEVICES_OPENED    : errText = "Dialog Bluetooth Devices failed, because device is already opened"; break;
		}


		return errText;
	}
}
