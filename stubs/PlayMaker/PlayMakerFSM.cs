// Stands in for PlayMaker's PlayMakerFSM component (global namespace): a MonoBehaviour that runs
// one Fsm. Start enters its start state, Update runs it each frame; when RestartOnEnable is set
// the FSM stops on disable and starts over on enable. SendEvent and BroadcastEvent send events.
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    private static readonly List<PlayMakerFSM> fsmList = new List<PlayMakerFSM>();

    [SerializeField] private Fsm fsm = new Fsm();

    [NonSerialized] private bool startedOnce;

    public Fsm Fsm
    {
        get
        {
            if (fsm.Owner == null)
            {
                fsm.Init(this);
            }
            return fsm;
        }
    }

    public FsmVariables FsmVariables
    {
        get { return Fsm.Variables; }
    }

    public string ActiveStateName
    {
        get { return Fsm.ActiveStateName; }
    }

    /// <summary>Sends the event to every FSM that is running.</summary>
    public static void BroadcastEvent(string eventName)
    {
        foreach (PlayMakerFSM target in fsmList.ToArray())
        {
            if (target != null && target.fsm.Started)
            {
                target.fsm.Event(eventName);
            }
        }
    }

    public static void BroadcastEvent(FsmEvent fsmEvent)
    {
        if (fsmEvent != null)
        {
            BroadcastEvent(fsmEvent.Name);
        }
    }

    public void SendEvent(string eventName)
    {
        Fsm.Event(eventName);
    }

    private void Awake()
    {
        fsm.Init(this);
        if (!fsmList.Contains(this))
        {
            fsmList.Add(this);
        }
    }

    private void OnEnable()
    {
        if (startedOnce && !fsm.Started)
        {
            fsm.Start();
        }
    }

    private void Start()
    {
        startedOnce = true;
        if (!fsm.Started)
        {
            fsm.Start();
        }
    }

    private void Update()
    {
        fsm.Update();
    }

    private void OnDisable()
    {
        if (fsm.RestartOnEnable)
        {
            fsm.Stop();
        }
    }

    private void OnDestroy()
    {
        fsmList.Remove(this);
    }
}
