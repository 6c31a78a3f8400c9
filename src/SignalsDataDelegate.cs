/// <summary>
/// Registers three float getters, audioSignal, videoSignal and dataSignal, each returning
/// GlitchManager's current strength for the matching signal type whenever it is read.
/// </summary>
public class SignalsDataDelegate : DataDelegate
{
    public SignalsDataDelegate()
        : base()
    {
    }

    public override void InitialiseDataDelegates()
    {
        // Audio
        CreateDataDelegate<float>("audioSignal", () =>
        {
            return (GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Audio));
        });

        CreateDataDelegate<float>("videoSignal", () =>
        {
            return (GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Video));
        });

        CreateDataDelegate<float>("dataSignal", () =>
        {
            return (GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Data));
        });
    }
}
