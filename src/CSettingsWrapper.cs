/*
 * Holds the text label for each FeliCa command and response event in public static strings, filled
 * from the application's Properties.Settings.Default store. The labels start empty and stay empty
 * until LoadPropertiesFromSettings runs. CFelicaType checks IsLoadedFromSettings before every
 * label lookup or list it builds, and calls the loader the first time a label is needed, so
 * callers that go through CFelicaType never see the empty starting values. Each field pairs with
 * one EFelicaType member, and its text is what gets stored in an event's EventType and later
 * compared in type checks.
 */
namespace DecoderFeliCa
{
    /// <summary>
    /// Wraps Properties.Settings.Default and loads them into properties of this class.
    /// </summary>
    public static class CSettingsWrapper
    {
        /// <summary>
        /// Starts false so that the first label request from CFelicaType triggers loading. Once it
        /// is true, no code shown loads again, so later edits to the settings store do not reach
        /// these fields unless LoadPropertiesFromSettings is called directly.
        /// </summary>
        public static bool IsLoadedFromSettings = false;

        /// <summary>
        /// Reads every label from the settings store in one pass and assigns it to the field of the
        /// same name. Calling it again overwrites the fields with the settings' current values, so
        /// it can refresh the labels at run time.
        /// </summary>
        public static void LoadPropertiesFromSettings()
        {
            // The flag is raised before the reads rather than after them. If a settings read
            // throws partway, the flag stays true, the fields already assigned keep their new
            // text, the rest keep what they held before, and the lazy checks in CFelicaType will
            // not try again.
            IsLoadedFromSettings = true;
            // Each line reads the settings property of the same name. Adding an EFelicaType member
            // therefore needs a new setting, a new field below, a line here, a case in
            // CFelicaType.GetFelicaTypeLabel and an entry in its reader or card list.
            EventType_ANTHENTICATION1_COMMAND = Properties.Settings.Default.EventType_ANTHENTICATION1_COMMAND;
            EventType_ANTHENTICATION1_RESPONSE = Properties.Settings.Default.EventType_ANTHENTICATION1_RESPONSE;
            EventType_ANTHENTICATION2_COMMAND = Properties.Settings.Default.EventType_ANTHENTICATION2_COMMAND;
            EventType_ANTHENTICATION2_RESPONSE = Properties.Settings.Default.EventType_ANTHENTICATION2_RESPONSE;
            EventType_CHANGE_SYSTEM_BLOCK_COMMAND = Properties.Settings.Default.EventType_CHANGE_SYSTEM_BLOCK_COMMAND;
            EventType_CHANGE_SYSTEM_BLOCK_RESPONSE = Properties.Settings.Default.EventType_CHANGE_SYSTEM_BLOCK_RESPONSE;
            EventType_POLLING_COMMAND = Properties.Settings.Default.EventType_POLLING_COMMAND;
            EventType_POLLING_RESPONSE = Properties.Settings.Default.EventType_POLLING_RESPONSE;
            EventType_READ_COMMAND = Properties.Settings.Default.EventType_READ_COMMAND;
            EventType_READ_RESPONSE = Properties.Settings.Default.EventType_READ_RESPONSE;
            EventType_READ_WITHOUT_ENCRYPTION_COMMAND = Properties.Settings.Default.EventType_READ_WITHOUT_ENCRYPTION_COMMAND;
            EventType_READ_WITHOUT_ENCRYPTION_RESPONSE = Properties.Settings.Default.EventType_READ_WITHOUT_ENCRYPTION_RESPONSE;
            EventType_REGISTER_AREA_COMMAND = Properties.Settings.Default.EventType_REGISTER_AREA_COMMAND;
            EventType_REGISTER_AREA_RESPONSE = Properties.Settings.Default.EventType_REGISTER_AREA_RESPONSE;
            EventType_REGISTER_ISSUE_ID_COMMAND = Properties.Settings.Default.EventType_REGISTER_ISSUE_ID_COMMAND;
            EventType_REGISTER_ISSUE_ID_EX_COMMAND = Properties.Settings.Default.EventType_REGISTER_ISSUE_ID_EX_COMMAND;
            EventType_REGISTER_ISSUE_ID_EX_RESPONSE = Properties.Settings.Default.EventType_REGISTER_ISSUE_ID_EX_RESPONSE;
            EventType_REGISTER_ISSUE_ID_RESPONSE = Properties.Settings.Default.EventType_REGISTER_ISSUE_ID_RESPONSE;
            EventType_REGISTER_MANUFACTURE_ID_COMMAND = Properties.Settings.Default.EventType_REGISTER_MANUFACTURE_ID_COMMAND;
            EventType_REGISTER_MANUFACTURE_ID_RESPONSE = Properties.Settings.Default.EventType_REGISTER_MANUFACTURE_ID_RESPONSE;
            EventType_REGISTER_SERVICE_COMMAND = Properties.Settings.Default.EventType_REGISTER_SERVICE_COMMAND;
            EventType_REGISTER_SERVICE_RESPONSE = Properties.Settings.Default.EventType_REGISTER_SERVICE_RESPONSE;
            EventType_REQUEST_RESPONSE_COMMAND = Properties.Settings.Default.EventType_REQUEST_RESPONSE_COMMAND;
            EventType_REQUEST_RESPONSE_RESPONSE = Properties.Settings.Default.EventType_REQUEST_RESPONSE_RESPONSE;
            EventType_REQUEST_SERVICE_COMMAND = Properties.Settings.Default.EventType_REQUEST_SERVICE_COMMAND;
            EventType_REQUEST_SERVICE_RESPONSE = Properties.Settings.Default.EventType_REQUEST_SERVICE_RESPONSE;
            EventType_REQUEST_SYSTEM_CODE_COMMAND = Properties.Settings.Default.EventType_REQUEST_SYSTEM_CODE_COMMAND;
            EventType_REQUEST_SYSTEM_CODE_RESPONSE = Properties.Settings.Default.EventType_REQUEST_SYSTEM_CODE_RESPONSE;
            EventType_SEARCH_SERVICE_CODE_COMMAND = Properties.Settings.Default.EventType_SEARCH_SERVICE_CODE_COMMAND;
            EventType_SEARCH_SERVICE_CODE_RESPONSE = Properties.Settings.Default.EventType_SEARCH_SERVICE_CODE_RESPONSE;
            EventType_SELF_DIAGNOSIS_COMMAND = Properties.Settings.Default.EventType_SELF_DIAGNOSIS_COMMAND;
            EventType_SELF_DIAGNOSIS_RESPONSE = Properties.Settings.Default.EventType_SELF_DIAGNOSIS_RESPONSE;
            EventType_SEPARATE_COMMAND = Properties.Settings.Default.EventType_SEPARATE_COMMAND;
            EventType_SEPARATE_RESPONSE = Properties.Settings.Default.EventType_SEPARATE_RESPONSE;
            EventType_WRITE_COMMAND = Properties.Settings.Default.EventType_WRITE_COMMAND;
            EventType_WRITE_RESPONSE = Properties.Settings.Default.EventType_WRITE_RESPONSE;
            EventType_WRITE_WITHOUT_ENCRYPTION_COMMAND = Properties.Settings.Default.EventType_WRITE_WITHOUT_ENCRYPTION_COMMAND;
            EventType_WRITE_WITHOUT_ENCRYPTION_RESPONSE = Properties.Settings.Default.EventType_WRITE_WITHOUT_ENCRYPTION_RESPONSE;
        }

        #region Event type labels
        /// <summary>
        /// These fields are public and writable, so any code can change a label directly. Type
        /// checks compare label text, so if two settings hold the same text, the matching
        /// EFelicaType members can no longer be told apart. IsType then returns true for both, and
        /// the reader or card list carries the text twice. Before loading, every field equals
        /// string.Empty, which is also what GetFelicaTypeLabel returns for an unmapped member.
        /// </summary>
        public static string EventType_ANTHENTICATION1_COMMAND = string.Empty;
        public static string EventType_ANTHENTICATION1_RESPONSE = string.Empty;
        public static string EventType_ANTHENTICATION2_COMMAND = string.Empty;
        public static string EventType_ANTHENTICATION2_RESPONSE = string.Empty;
        public static string EventType_CHANGE_SYSTEM_BLOCK_COMMAND = string.Empty;
        public static string EventType_CHANGE_SYSTEM_BLOCK_RESPONSE = string.Empty;
        public static string EventType_POLLING_COMMAND = string.Empty;
        public static string EventType_POLLING_RESPONSE = string.Empty;
        public static string EventType_READ_COMMAND = string.Empty;
        public static string EventType_READ_RESPONSE = string.Empty;
        public static string EventType_READ_WITHOUT_ENCRYPTION_COMMAND = string.Empty;
        public static string EventType_READ_WITHOUT_ENCRYPTION_RESPONSE = string.Empty;
        public static string EventType_REGISTER_AREA_COMMAND = string.Empty;
        public static string EventType_REGISTER_AREA_RESPONSE = string.Empty;
        public static string EventType_REGISTER_ISSUE_ID_COMMAND = string.Empty;
        public static string EventType_REGISTER_ISSUE_ID_EX_COMMAND = string.Empty;
        public static string EventType_REGISTER_ISSUE_ID_EX_RESPONSE = string.Empty;
        public static string EventType_REGISTER_ISSUE_ID_RESPONSE = string.Empty;
        public static string EventType_REGISTER_MANUFACTURE_ID_COMMAND = string.Empty;
        public static string EventType_REGISTER_MANUFACTURE_ID_RESPONSE = string.Empty;
        public static string EventType_REGISTER_SERVICE_COMMAND = string.Empty;
        public static string EventType_REGISTER_SERVICE_RESPONSE = string.Empty;
        public static string EventType_REQUEST_RESPONSE_COMMAND = string.Empty;
        public static string EventType_REQUEST_RESPONSE_RESPONSE = string.Empty;
        public static string EventType_REQUEST_SERVICE_COMMAND = string.Empty;
        public static string EventType_REQUEST_SERVICE_RESPONSE  = string.Empty;
        public static string EventType_REQUEST_SYSTEM_CODE_COMMAND = string.Empty;
        public static string EventType_REQUEST_SYSTEM_CODE_RESPONSE = string.Empty;
        public static string EventType_SEARCH_SERVICE_CODE_COMMAND = string.Empty;
        public static string EventType_SEARCH_SERVICE_CODE_RESPONSE = string.Empty;
        public static string EventType_SELF_DIAGNOSIS_COMMAND = string.Empty;
        public static string EventType_SELF_DIAGNOSIS_RESPONSE = string.Empty;
        public static string EventType_SEPARATE_COMMAND = string.Empty;
        public static string EventType_SEPARATE_RESPONSE = string.Empty;
        public static string EventType_WRITE_COMMAND = string.Empty;
        public static string EventType_WRITE_RESPONSE = string.Empty;
        /// <summary>
        /// COMMAND fields feed CFelicaType's reader list and RESPONSE fields feed its card list.
        /// Each of these fields appears in exactly one of the two lists.
        /// </summary>
        public static string EventType_WRITE_WITHOUT_ENCRYPTION_COMMAND = string.Empty;
        public static string EventType_WRITE_WITHOUT_ENCRYPTION_RESPONSE = string.Empty;
        #endregion
    }
}
