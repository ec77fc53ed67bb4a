/// <summary>
/// A script action that shows a background speech bubble through a DialoguerLogic. Initialize
/// configures the bubble and fires it. Update counts down the stay-open time, but only after the
/// dialoguer reports is_finished. It then closes the bubble, marks itself FINISHED and alerts the
/// director.
/// </summary>
public class SA_BgTalkLogic : UnityEngine.MonoBehaviour, IScriptAction
{
    private bool _non_blocked_action;

    private ScriptActionStatus _sa_status;

    private float _timer;

    private DialoguerLogic _dialoguer;

    private UnityEngine.Transform _owner;

    public void Initialize(DialoguerLogic dialoguer, string text, UnityEngine.Transform owner, string profile, float time_to_stay_open, bool non_block, string csv_voice_class, float csv_voice_pitch)
    {
        this._sa_status = ScriptActionStatus.NOT_FINISHED;
        this._owner = owner;
        this._non_blocked_action = non_block;
        this._timer = time_to_stay_open;
        this._dialoguer = dialoguer;
        this._dialoguer.performing_bg_talk = true;
        this._dialoguer.SetAppearance(profile);
        this._dialoguer.SetOwnerAndPosition(owner, -1f, -1f);
        this._dialoguer.SetAttributes(text, false, UnityEngine.Color.white, UnityEngine.Color.black, 0f, 0f, csv_voice_class, csv_voice_pitch, 0f);
        // Moving the bubble to the first sibling makes the UI draw it behind its sibling elements.
        this._dialoguer.text_bubble.SetAsFirstSibling();
        dialoguer.Fire();
    }

    public ScriptActionStatus GetStatus()
    {
        return this._sa_status;
    }

    public void ExecuteLastInstruction()
    {
    }

    public void RecycleMe()
    {
        ObjectPoolExtensions.Recycle(base.gameObject);
    }

    public UnityEngine.GameObject Get_SA_GameObject()
    {
        return base.gameObject;
    }

    public IScriptActionMoveable Get_SA_Subject()
    {
        return null;
    }

    private void Update()
    {
        if (this._sa_status == ScriptActionStatus.FINISHED)
        {
            return;
        }
        // The countdown only starts once the text has finished; a stay time of 0 closes the bubble
        // on the first frame after that.
        if (this._dialoguer.is_finished)
        {
            this._timer -= UnityEngine.Time.deltaTime;
            if (this._timer <= 0f)
            {
                this._dialoguer.Exit();
                this._sa_status = ScriptActionStatus.FINISHED;
                // The director is alerted whatever the value of _non_blocked_action.
                PT2.director.AlertNonBlockingActionFinished();
            }
        }
    }
}
