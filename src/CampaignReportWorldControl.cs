/*
 * Singleton world control bound to a CampaignReportDataDelegate; its static methods forward to the
 * delegate and update the shown instance, including the MVP portrait.
 */
using UnityEngine;

public class CampaignReportWorldControl : WorldControlDataDelegate<CampaignReportWorldControl, CampaignReportDataDelegate>
{
    [SerializeField]
    private PortraitViewControl mvpPortrait;

    protected override void OnWorldControlDataDelegateStart()
    {
        
    }

    public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
    {
        // Refreshes at rate 5 and is suspended during MainMenuGameState.
        updateRate = 5.0f;
        initialiseAfterGameState = null;
        suspendOnGameState = new System.Type[]{
            typeof(MainMenuGameState)
        };
    }

    public override void OnPostDataDelegateInitialisation()
    {

    }

    public static void SetMVP()
    {
        DataDelegate.SetMVP();
        // The report suspended on the return from an earlier ending runs again for this one.
        Instance.ResumeDataDelegate();
    }

    public static void UpdateDataDelegate()
    {
        // Resumes and forces initialisation before Update so the portrait below is read from
        // current data.
        DataDelegate.Resume();
        Instance.ForceDataDelegateInitialisation();
        DataDelegate.Update();

        Vector4 portraitImageData = Vector4.zero;
        Texture2D mvpPortrait = DataDelegate.GetMVPPortrait(out portraitImageData);
        // With no MVP portrait the default one is shown and no edit data is applied.
        if (mvpPortrait == null)
        {
            Instance.mvpPortrait.LoadImage(CharacterGenerationWorldControl.DefaultPortrait);
        }
        else
        {
            Instance.mvpPortrait.LoadImage(mvpPortrait);
            Instance.mvpPortrait.SetImageEditData(portraitImageData);
        }
    }
}
