// Stands in for PlayMaker's PlayMakerGlobals (global namespace): the global variables shared by
// all FSMs. The instance is loaded from Resources ("PlayMakerGlobals") when a description exists,
// else made empty.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerGlobals : ScriptableObject
{
    private static PlayMakerGlobals instance;

    public FsmVariables variables = new FsmVariables();

    public static PlayMakerGlobals Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<PlayMakerGlobals>("PlayMakerGlobals");
                if (instance == null)
                {
                    instance = ScriptableObject.CreateInstance<PlayMakerGlobals>();
                }
            }
            return instance;
        }
    }

    public FsmVariables Variables
    {
        get { return variables ?? (variables = new FsmVariables()); }
    }
}
