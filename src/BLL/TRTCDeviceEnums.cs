namespace CaltaTo.BLL
{
    /// <summary>Device kinds in the SDK's OnDevicePluginInOut "type" field.</summary>
    public enum TRTCDeviceType
    {
        TRTCDeviceTypeUnknown = -1,
        TRTCDeviceTypeMic = 0,
        TRTCDeviceTypeSpeaker = 1,
        TRTCDeviceTypeCamera = 2
    }

    /// <summary>Device changes in the SDK's OnDevicePluginInOut "state" field.</summary>
    public enum TRTCDeviceState
    {
        TRTCDeviceStateAdd = 0,
        TRTCDeviceStateRemove = 1,
        TRTCDeviceStateActive = 2
    }
}
