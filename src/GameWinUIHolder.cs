/*
 * Holds inspector-assigned references to the game-win frames, controls and scrolling end-game
 * text, and exposes them through getter-only properties; it has no behaviour of its own.
 */
using UnityEngine;

public class GameWinUIHolder : MonoBehaviourBase
{
    [SerializeField]
    FrameViewControl[] gameWinFrames;

    [SerializeField]
    ViewControl[] gameWinControls;

    [SerializeField]
    ScrollingTextViewControl endGameText;

    public FrameViewControl[] GameWinFrames
    {
        get
        {
            return this.gameWinFrames;
        }
    }

    public ViewControl[] GameWinControls
    {
        get
        {
            return this.gameWinControls;
        }
    }

    public ScrollingTextViewControl EndGameTextControl
    {
        get
        {
            return (this.endGameText);
        }
    }
}
