/*
 * On a left click, waits 0.1 seconds and then shows either the history or the skills view,
 * depending on the dial on the same object. Before that, it fills the history text with the
 * selected deadnaut's backstory. Dial position 0 shows history, and any other position shows
 * skills.
 */
using UnityEngine;

public class HistoryAndSkillsInteractionHandler : WorldControlInteractionScript
{
    [SerializeField]
    private ViewControl historyViewControl;

    [SerializeField]
    private ScrollingTextViewControl historyText;

    [SerializeField]
    private ViewControl skillsViewControl;

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        if (inputState.LeftMouseButton)
        {
            // Invoke finds the method by its name string, so renaming UpdateSkillsAndHistory
            // breaks this call without a compile error.
            Invoke("UpdateSkillsAndHistory", 0.1f);
        }
    }

    private void UpdateSkillsAndHistory()
    {
        DeadnautAgentGameEntity deadnaut = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();

        if (deadnaut != null)
        {
            string text = deadnaut.GetGameModel<DeadnautAgentGameModel>().Backstory;
            historyText.Text = text;
        }

        DialWorldControl dialControl = GetComponent<DialWorldControl>();

        if (dialControl.CurrentDialPosition == 0)
        {
            skillsViewControl.gameObject.SetActive(false);
            historyViewControl.gameObject.SetActive(true);
        }
        else
        {
            historyViewControl.gameObject.SetActive(false);
            skillsViewControl.gameObject.SetActive(true);
        }
    }
}
