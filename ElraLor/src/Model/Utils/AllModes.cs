namespace ElraLor.Model.Utils
{
    /// <summary>
    /// Zone modes by CurrentMode code (same codes as ApplianceMode). Plain, Immerse and SwimSpa
    /// variants of a mode all light that mode's button.
    /// </summary>
    public enum AllModes
    {
        Schedule = 0,
        Eco = 7,
        Comfort = 4,
        Away = 1,
        ImmerseEco = 8,
        ImmerseComfort = 5,
        ImmerseAway = 2,
        SwimSpaEco = 9,
        SwimSpaComfort = 6,
        SwimSpaAway = 3
    }
}
