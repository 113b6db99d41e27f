namespace ElraLor.Common.Constants
{
    // We need to distinguish all 9 appliance modes, since we need to handle Away, Eco, and Comfort mode differently and are also displaying all
    // 9 different state images. Unknown is really an error state, because we can not determine any state.
    public enum ApplianceMode
    {
        /// <summary>
        /// Timer comes first and is the default value; Unknown is last and marks a state that could
        /// not be determined.
        /// </summary>
        Timer,
        AwayNow,
        AwayConstant,
        AwayTimed,
        ComfortNow,
        ComfortConstant,
        ComfortTimed,
        EcoNow,
        EcoConstant,
        EcoTimed,
        Unknown,
    }
}
