/*
 * String keys that name app-wide messages: navigation, login, log sharing and cleaning, errors,
 * sync completion, and machine events for scan, program, speed, temperature, power, timer, status,
 * errors and recipe steps. Because each key is const, its value is compiled into every caller that
 * uses it.
 */
namespace EvleDor
{
    public static class MessageKeys
    {
        public const string RefreshBar = "refresh_bar";
        public const string NavigateLogin = "navigate_login";

        public const string ShareLog = "share_log";
        public const string CleanLog = "clean_log";

        public const string NavigateToPageIndex = "navigate_to_page_index";
        public const string SelectMenuIndex = "select_menu_index";

        public const string Error = "error";
        public const string Connection = "connection";
        public const string LoggedIn = "loggedin";

        public const string Message = "message";

        public const string SyncCompleted = "sync_completed";

        // SmartCook messages

        public const string MachineUpdate = "machineupdate";
        public const string MachineScan = "machinescan";
        public const string MachineRecipe = "machinerecipe";
        public const string MachineProgram = "machineprogram";
        public const string MachineSpeed = "machinespeed";
        public const string MachineTemperature = "machinetemperature";
        public const string MachinePower = "machinepower";
        public const string MachineTimer = "machinetimer";
        /// <summary>
        /// Inside this class the name MachineStatus resolves to this constant rather than the
        /// MachineStatus enum, so refer to the enum with a qualifier here.
        /// </summary>
        public const string MachineStatus = "machinetstatus";
        public const string MachineError = "machineterror";
        public const string RecipeStep = "set_recipe";


        // Program List messages
        public const string OpenPicker = "openpicker";
        /// <summary>
        /// Same value as OpenPicker, so the two constants name one key and a message sent under
        /// either cannot be told apart.
        /// </summary>
        public const string TimePickerValue = "openpicker";

        // Run Machine
        public const string ProgramEnded = "program_ended";

        //Device Control
        public const string SetProgram = "set_program";
        /// <summary>
        /// Same value as RecipeStep, so both constants identify the same message key.
        /// </summary>
        public const string SetRecipe = "set_recipe";
    }
}
