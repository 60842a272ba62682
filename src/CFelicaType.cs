using System;
using System.Collections.Generic;
using System.Linq;

namespace DecoderFeliCa
{
    /// <summary>
    /// Custom class that inherits from CEventType.
    /// Redefines own labels by reading settings from Settings.
    /// </summary>
    [Serializable]
    public class CFelicaType : DecodeUtils.CEventType
    {
        #region Enum
        /// <summary>
        /// Enum of the different FeliCa player events types.
        /// Corresponds to the request and reply of the player.
        /// </summary>
        public enum EFelicaType
        {
            /// <summary>
            /// Command player FeliCa polling.
            /// </summary>
            POLLING_COMMAND,
            /// <summary>
            /// Reply player FeliCa polling.
            /// </summary>
            POLLING_RESPONSE,
            /// <summary>
            /// Command player FeliCa request service.
            /// </summary>
            REQUEST_SERVICE_COMMAND,
            /// <summary>
            /// Reply player FeliCa request service.
            /// </summary>
            REQUEST_SERVICE_RESPONSE,
            /// <summary>
            /// Command player FeliCa request response.
            /// </summary>
            REQUEST_RESPONSE_COMMAND,
            /// <summary>
            /// Reply player FeliCa request response.
            /// </summary>
            REQUEST_RESPONSE_RESPONSE,
            /// <summary>
            /// Command player FeliCa read without encryption.
            /// </summary>
            READ_WITHOUT_ENCRYPTION_COMMAND,
            /// <summary>
            /// Reply player FeliCa read without encryption.
            /// </summary>
            READ_WITHOUT_ENCRYPTION_RESPONSE,
            /// <summary>
            /// Command player FeliCa write without encryption.
            /// </summary>
            WRITE_WITHOUT_ENCRYPTION_COMMAND,
            /// <summary>
            /// Reply player FeliCa write without encryption.
            /// </summary>
            WRITE_WITHOUT_ENCRYPTION_RESPONSE,
            /// <summary>
            /// Command player FeliCa search service code.
            /// </summary>
            SEARCH_SERVICE_CODE_COMMAND,
            /// <summary>
            /// Reply player FeliCa search service code.
            /// </summary>
            SEARCH_SERVICE_CODE_RESPONSE,
            /// <summary>
            /// Command player FeliCa request system code.
            /// </summary>
            REQUEST_SYSTEM_CODE_COMMAND,
            /// <summary>
            /// Reply player FeliCa request system code.
            /// </summary>
            REQUEST_SYSTEM_CODE_RESPONSE,
            /// <summary>
            /// Command player FeliCa anthentication 1.
            /// </summary>
            ANTHENTICATION1_COMMAND,
            /// <summary>
            /// Reply player FeliCa anthentication 1.
            /// </summary>
            ANTHENTICATION1_RESPONSE,
            /// <summary>
            /// Command player FeliCa anthentication 2.
            /// </summary>
            ANTHENTICATION2_COMMAND,
            /// <summary>
            /// Reply player FeliCa anthentication 2.
            /// </summary>
            ANTHENTICATION2_RESPONSE,
            /// <summary>
            /// Command player FeliCa read.
            /// </summary>
            READ_COMMAND,
            /// <summary>
            /// Reply player FeliCa read.
            /// </summary>
            READ_RESPONSE,
            /// <summary>
            /// Command player FeliCa write.
            /// </summary>
            WRITE_COMMAND,
            /// <summary>
            /// Reply player FeliCa write.
            /// </summary>
            WRITE_RESPONSE,
            /// <summary>
            /// Command player FeliCa register issue id.
            /// </summary>
            REGISTER_ISSUE_ID_COMMAND,
            /// <summary>
            /// Reply player FeliCa register issue id.
            /// </summary>
            REGISTER_ISSUE_ID_RESPONSE,
            /// <summary>
            /// Command player FeliCa register area.
            /// </summary>
            REGISTER_AREA_COMMAND,
            /// <summary>
            /// Reply player FeliCa register area.
            /// </summary>
            REGISTER_AREA_RESPONSE,
            /// <summary>
            /// Command player FeliCa register service.
            /// </summary>
            REGISTER_SERVICE_COMMAND,
            /// <summary>
            /// Reply player FeliCa register service.
            /// </summary>
            REGISTER_SERVICE_RESPONSE,
            /// <summary>
            /// Command player FeliCa register issue id extended.
            /// </summary>
            REGISTER_ISSUE_ID_EX_COMMAND,
            /// <summary>
            /// Reply player FeliCa register issue id extended.
            /// </summary>
            REGISTER_ISSUE_ID_EX_RESPONSE,
            /// <summary>
            /// Command player FeliCa separate.
            /// </summary>
            SEPARATE_COMMAND,
            /// <summary>
            /// Reply player FeliCa separate.
            /// </summary>
            SEPARATE_RESPONSE,
            /// <summary>
            /// Command player FeliCa change system block.
            /// </summary>
            CHANGE_SYSTEM_BLOCK_COMMAND,
            /// <summary>
            /// Reply player FeliCa change system block.
            /// </summary>
            CHANGE_SYSTEM_BLOCK_RESPONSE,
            /// <summary>
            /// Command player FeliCa register manufacture id.
            /// </summary>
            REGISTER_MANUFACTURE_ID_COMMAND,
            /// <summary>
            /// Reply player FeliCa register manufacture id.
            /// </summary>
            REGISTER_MANUFACTURE_ID_RESPONSE,
            /// <summary>
            /// Command player FeliCa self diagnosis.
            /// </summary>
            SELF_DIAGNOSIS_COMMAND,
            /// <summary>
            /// Reply player FeliCa self diagnosis.
            /// </summary>
            SELF_DIAGNOSIS_RESPONSE
        }
        #endregion

        /// <summary>
        /// A default instance carries the base "No" label rather than any FeliCa label.
        /// </summary>
        public CFelicaType()
        {
            // This uses the base class lookup, so it does not go through the settings load
            // performed by GetFelicaTypeLabel.
            EventType = DecodeUtils.CEventType.GetTypeBaseLabel(EEventTypeBase.No);
        }

        /// <summary>
        /// Builds an instance holding the configured label for a FeliCa command or response.
        /// </summary>
        public CFelicaType(EFelicaType type)
        {
            // Only the label string is stored, not the enum value. Later comparisons therefore go
            // through the label text.
            EventType = GetFelicaTypeLabel(type);
        }

        /// <summary>
        /// Builds an instance holding one of the base event type labels instead of a FeliCa label.
        /// </summary>
        public CFelicaType(EEventTypeBase type)
        {
            // The base label is resolved by the parent class, independently of the FeliCa
            // settings.
            EventType = GetTypeBaseLabel(type);
        }

        /// <summary>
        /// Changes values of Type.
        /// </summary>
        /// <param name="eventType"></param>
        public void ChangeType(EFelicaType eventType)
        {
            // This overwrites the stored label. An out-of-range enum value leaves the instance
            // with an empty label.
            EventType = GetFelicaTypeLabel(eventType);
        }

        /// <summary>
        /// Indicates if the Type is the good one in input.
        /// </summary>
        /// <param name="type"></param>
        /// <returns>True -> is the good one.</returns>
        public bool IsType(EFelicaType type)
        {
            // This is an ordinal, case-sensitive string comparison against the current settings
            // label. If two settings entries hold the same text, both enum values match.
            return this.EventType == GetFelicaTypeLabel(type);
        }

        /// <summary>
        /// Indicates if the Type is the good one in input.
        /// </summary>
        /// <returns>True -> is the good one.</returns>
        public static bool IsType(string typeStr, EFelicaType type)
        {
            // This is the same check as the instance overload, for raw label strings read from an
            // event. The string is compared to the label exactly as configured, with no trimming
            // or case folding.
            return typeStr == GetFelicaTypeLabel(type);
        }

        /// <summary>
        /// Get the label to set in CEvent for the type FeliCa.
        /// </summary>
        /// <param name="eventType"></param>
        /// <returns></returns>
        public static string GetFelicaTypeLabel(EFelicaType eventType)
        {
            // Labels live in the settings rather than in code, so they are loaded on first use.
            // Every public entry point repeats this check, so whichever method runs first triggers
            // the load.
            if (!CSettingsWrapper.IsLoadedFromSettings)
            {
                CSettingsWrapper.LoadPropertiesFromSettings();
            }
            // Cases are listed alphabetically, not in enum order. Every enum value needs its own
            // case here, or its label silently falls through to the default below.
            switch (eventType)
            {
                case EFelicaType.ANTHENTICATION1_COMMAND:
                    return CSettingsWrapper.EventType_ANTHENTICATION1_COMMAND;
                case EFelicaType.ANTHENTICATION1_RESPONSE:
                    return CSettingsWrapper.EventType_ANTHENTICATION1_RESPONSE;
                case EFelicaType.ANTHENTICATION2_COMMAND:
                    return CSettingsWrapper.EventType_ANTHENTICATION2_COMMAND;
                case EFelicaType.ANTHENTICATION2_RESPONSE:
                    return CSettingsWrapper.EventType_ANTHENTICATION2_RESPONSE;
                case EFelicaType.CHANGE_SYSTEM_BLOCK_COMMAND:
                    return CSettingsWrapper.EventType_CHANGE_SYSTEM_BLOCK_COMMAND;
                case EFelicaType.CHANGE_SYSTEM_BLOCK_RESPONSE:
                    return CSettingsWrapper.EventType_CHANGE_SYSTEM_BLOCK_RESPONSE;
                case EFelicaType.POLLING_COMMAND:
                    return CSettingsWrapper.EventType_POLLING_COMMAND;
                case EFelicaType.POLLING_RESPONSE:
                    return CSettingsWrapper.EventType_POLLING_RESPONSE;
                case EFelicaType.READ_COMMAND:
                    return CSettingsWrapper.EventType_READ_COMMAND;
                case EFelicaType.READ_RESPONSE:
                    return CSettingsWrapper.EventType_READ_RESPONSE;
                case EFelicaType.READ_WITHOUT_ENCRYPTION_COMMAND:
                    return CSettingsWrapper.EventType_READ_WITHOUT_ENCRYPTION_COMMAND;
                case EFelicaType.READ_WITHOUT_ENCRYPTION_RESPONSE:
                    return CSettingsWrapper.EventType_READ_WITHOUT_ENCRYPTION_RESPONSE;
                case EFelicaType.REGISTER_AREA_COMMAND:
                    return CSettingsWrapper.EventType_REGISTER_AREA_COMMAND;
                case EFelicaType.REGISTER_AREA_RESPONSE:
                    return CSettingsWrapper.EventType_REGISTER_AREA_RESPONSE;
                case EFelicaType.REGISTER_ISSUE_ID_COMMAND:
                    return CSettingsWrapper.EventType_REGISTER_ISSUE_ID_COMMAND;
                case EFelicaType.REGISTER_ISSUE_ID_EX_COMMAND:
                    return CSettingsWrapper.EventType_REGISTER_ISSUE_ID_EX_COMMAND;
                case EFelicaType.REGISTER_ISSUE_ID_EX_RESPONSE:
                    return CSettingsWrapper.EventType_REGISTER_ISSUE_ID_EX_RESPONSE;
                case EFelicaType.REGISTER_ISSUE_ID_RESPONSE:
                    return CSettingsWrapper.EventType_REGISTER_ISSUE_ID_RESPONSE;
                case EFelicaType.REGISTER_MANUFACTURE_ID_COMMAND:
                    return CSettingsWrapper.EventType_REGISTER_MANUFACTURE_ID_COMMAND;
                case EFelicaType.REGISTER_MANUFACTURE_ID_RESPONSE:
                    return CSettingsWrapper.EventType_REGISTER_MANUFACTURE_ID_RESPONSE;
                case EFelicaType.REGISTER_SERVICE_COMMAND:
                    return CSettingsWrapper.EventType_REGISTER_SERVICE_COMMAND;
                case EFelicaType.REGISTER_SERVICE_RESPONSE:
                    return CSettingsWrapper.EventType_REGISTER_SERVICE_RESPONSE;
                case EFelicaType.REQUEST_RESPONSE_COMMAND:
                    return CSettingsWrapper.EventType_REQUEST_RESPONSE_COMMAND;
                case EFelicaType.REQUEST_RESPONSE_RESPONSE:
                    return CSettingsWrapper.EventType_REQUEST_RESPONSE_RESPONSE;
                case EFelicaType.REQUEST_SERVICE_COMMAND:
                    return CSettingsWrapper.EventType_REQUEST_SERVICE_COMMAND;
                case EFelicaType.REQUEST_SERVICE_RESPONSE:
                    return CSettingsWrapper.EventType_REQUEST_SERVICE_RESPONSE;
                case EFelicaType.REQUEST_SYSTEM_CODE_COMMAND:
                    return CSettingsWrapper.EventType_REQUEST_SYSTEM_CODE_COMMAND;
                case EFelicaType.REQUEST_SYSTEM_CODE_RESPONSE:
                    return CSettingsWrapper.EventType_REQUEST_SYSTEM_CODE_RESPONSE;
                case EFelicaType.SEARCH_SERVICE_CODE_COMMAND:
                    return CSettingsWrapper.EventType_SEARCH_SERVICE_CODE_COMMAND;
                case EFelicaType.SEARCH_SERVICE_CODE_RESPONSE:
                    return CSettingsWrapper.EventType_SEARCH_SERVICE_CODE_RESPONSE;
                case EFelicaType.SELF_DIAGNOSIS_COMMAND:
                    return CSettingsWrapper.EventType_SELF_DIAGNOSIS_COMMAND;
                case EFelicaType.SELF_DIAGNOSIS_RESPONSE:
                    return CSettingsWrapper.EventType_SELF_DIAGNOSIS_RESPONSE;
                case EFelicaType.SEPARATE_COMMAND:
                    return CSettingsWrapper.EventType_SEPARATE_COMMAND;
                case EFelicaType.SEPARATE_RESPONSE:
                    return CSettingsWrapper.EventType_SEPARATE_RESPONSE;
                case EFelicaType.WRITE_COMMAND:
                    return CSettingsWrapper.EventType_WRITE_COMMAND;
                case EFelicaType.WRITE_RESPONSE:
                    return CSettingsWrapper.EventType_WRITE_RESPONSE;
                case EFelicaType.WRITE_WITHOUT_ENCRYPTION_COMMAND:
                    return CSettingsWrapper.EventType_WRITE_WITHOUT_ENCRYPTION_COMMAND;
                case EFelicaType.WRITE_WITHOUT_ENCRYPTION_RESPONSE:
                    return CSettingsWrapper.EventType_WRITE_WITHOUT_ENCRYPTION_RESPONSE;
                // Reached only for a value outside the 38 declared members, for example an integer
                // cast to EFelicaType. It yields an empty label instead of throwing.
                default:
                    // Callers get an empty string back, so IsType with such a value is true only
                    // when the stored label is itself empty.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Liste des types FeliCa émis par le player.
        /// </summary>
        /// <returns>Liste des strings.</returns>
        public static List<string> GetReaderFelicaTypeLabel()
        {
            // The load check is repeated here because this list can be requested before any label
            // lookup has run.
            if (!CSettingsWrapper.IsLoadedFromSettings)
            {
                CSettingsWrapper.LoadPropertiesFromSettings();
            }

            // This holds exactly the 19 _COMMAND labels, one per command/response pair. A new
            // command added to EFelicaType must also be added here, or it will not be recognised
            // as reader-emitted. A fresh list is built on each call, so callers may modify it
            // without affecting later calls.
            return new List<string>()
            {
                CSettingsWrapper.EventType_ANTHENTICATION1_COMMAND,
                CSettingsWrapper.EventType_ANTHENTICATION2_COMMAND,
                CSettingsWrapper.EventType_CHANGE_SYSTEM_BLOCK_COMMAND,
                CSettingsWrapper.EventType_POLLING_COMMAND,
                CSettingsWrapper.EventType_READ_COMMAND,
                CSettingsWrapper.EventType_READ_WITHOUT_ENCRYPTION_COMMAND,
                CSettingsWrapper.EventType_REGISTER_AREA_COMMAND,
                CSettingsWrapper.EventType_REGISTER_ISSUE_ID_COMMAND,
                CSettingsWrapper.EventType_REGISTER_ISSUE_ID_EX_COMMAND,
                CSettingsWrapper.EventType_REGISTER_MANUFACTURE_ID_COMMAND,
                CSettingsWrapper.EventType_REGISTER_SERVICE_COMMAND,
                CSettingsWrapper.EventType_REQUEST_RESPONSE_COMMAND,
                CSettingsWrapper.EventType_REQUEST_SERVICE_COMMAND,
                CSettingsWrapper.EventType_REQUEST_SYSTEM_CODE_COMMAND,
                CSettingsWrapper.EventType_SEARCH_SERVICE_CODE_COMMAND,
                CSettingsWrapper.EventType_SELF_DIAGNOSIS_COMMAND,
                CSettingsWrapper.EventType_SEPARATE_COMMAND,
                CSettingsWrapper.EventType_WRITE_COMMAND,
                CSettingsWrapper.EventType_WRITE_WITHOUT_ENCRYPTION_COMMAND
            };
        }

        /// <summary>
        /// Liste des types FeliCa émis par la carte.
        /// </summary>
        /// <returns>Liste des strings.</returns>
        public static List<string> GetCardFelicaTypeLabel()
        {
            // The load check is repeated for the same reason as in GetReaderFelicaTypeLabel.
            if (!CSettingsWrapper.IsLoadedFromSettings)
            {
                CSettingsWrapper.LoadPropertiesFromSettings();
            }
            // This is the 19 _RESPONSE labels, the mirror of the reader list. Each response added
            // to EFelicaType must be added here as well. Together the two lists cover all 38 enum
            // values, with no label in both.
            return new List<string>()
            {
                CSettingsWrapper.EventType_ANTHENTICATION1_RESPONSE,
                CSettingsWrapper.EventType_ANTHENTICATION2_RESPONSE,
                CSettingsWrapper.EventType_CHANGE_SYSTEM_BLOCK_RESPONSE,
                CSettingsWrapper.EventType_POLLING_RESPONSE,
                CSettingsWrapper.EventType_READ_RESPONSE,
                CSettingsWrapper.EventType_READ_WITHOUT_ENCRYPTION_RESPONSE,
                CSettingsWrapper.EventType_REGISTER_AREA_RESPONSE,
                CSettingsWrapper.EventType_REGISTER_ISSUE_ID_EX_RESPONSE,
                CSettingsWrapper.EventType_REGISTER_ISSUE_ID_RESPONSE,
                CSettingsWrapper.EventType_REGISTER_MANUFACTURE_ID_RESPONSE,
                CSettingsWrapper.EventType_REGISTER_SERVICE_RESPONSE,
                CSettingsWrapper.EventType_REQUEST_RESPONSE_RESPONSE,
                CSettingsWrapper.EventType_REQUEST_SERVICE_RESPONSE,
                CSettingsWrapper.EventType_REQUEST_SYSTEM_CODE_RESPONSE,
                CSettingsWrapper.EventType_SEARCH_SERVICE_CODE_RESPONSE,
                CSettingsWrapper.EventType_SELF_DIAGNOSIS_RESPONSE,
                CSettingsWrapper.EventType_SEPARATE_RESPONSE,
                CSettingsWrapper.EventType_WRITE_RESPONSE,
                CSettingsWrapper.EventType_WRITE_WITHOUT_ENCRYPTION_RESPONSE
            };
        }
    }
}
