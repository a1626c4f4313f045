/*
 * Runs one tutorial page: a press on its EventTrigger area sends a submit event to executeTarget
 * and then raises onExecuteTarget so the owner can move on. Initial also fills the message's
 * parameters with localized text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class TutorialPageCtrl : MonoBehaviour {
    [SerializeField]
    EventTrigger eventTrigger;
    [SerializeField]
    LangTextCtrl messageTextCtrl;
    [SerializeField]
    List<string> messageTextParamKeys = new List<string>();

    public GameObject executeTarget = null;

    public UnityEvent onEnablePage = new UnityEvent();
    public UnityEvent onExecuteTarget = new UnityEvent();

    private void OnEnable()
    {
        // Runs each time the page is shown, not only the first time.
        onEnablePage.Invoke();
    }

    public void Initial()
    {
        if (eventTrigger!=null)
        {
            var entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            // Reacts on pointer down rather than on click.
            entry.callback.AddListener((eventData) => SubmitTarget());
            eventTrigger.triggers.Add(entry);
        }
        
        UpdateMessageTextParam();
    }

    void SubmitTarget()
    {
        if (executeTarget != null)
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            // executeTarget's submit handlers run as if it had been submitted directly.
            ExecuteEvents.Execute(executeTarget, pointerEventData, ExecuteEvents.submitHandler);
        }
        onExecuteTarget.Invoke();
    }

    void UpdateMessageTextParam()
    {
        if (messageTextCtrl != null)
        {
            LangMgr lm = MonoSingleton<LangMgr>.Instance;
            string[] pargs = messageTextParamKeys.ToArray();
            for (int i = 0; i < pargs.Length; i++)
            {
                string t = lm.GetText(pargs[i]);
                // A key with no translation is passed through unchanged as the literal parameter.
                if (t.Length > 0)
                {
                    pargs[i] = t;
                }
            }
            messageTextCtrl.UpdateParam(pargs);
        }
    }
}
