// Stand-in for the analyzer's decoding framework (assembly DecodeUtils, namespace DecodeUtils.Enums): the analyzer
// cannot be had, so this holds just the values that the FeliCa decoder uses.
namespace DecodeUtils.Enums
{
    /// <summary>
    /// Protocols of the events.
    /// </summary>
    public enum EProtocol
    {
        FELICA,
        FELICA_212kbps
    }

    /// <summary>
    /// Who sent an event.
    /// </summary>
    public enum ESender
    {
        READER,
        CARD,
        UNKNOWN
    }

    /// <summary>
    /// Status of an event.
    /// </summary>
    public enum EErrorCode
    {
        NO_ERROR,
        CRC_ERROR,
        INVALID_FELICA_LEN,
        INVALID_POLLING_RESPONSE_LEN_12,
        UNKNOWN_FELICA_TAG
    }

    /// <summary>
    /// Bit rates, as a division of the carrier frequency fc.
    /// </summary>
    public enum EBitRate
    {
        FC_DIV_128,
        FC_DIV_64,
        FC_DIV_32,
        FC_DIV_16
    }
}
