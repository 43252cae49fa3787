/*
 * Exposes Master Audio operations as PlayMaker state actions, so a state machine can mute, pause,
 * solo, stop or restore buses, change music ducking, act on all sound at once, or fire a custom
 * event. Each action reads its inspector fields in OnEnter, makes one or more static calls on
 * MasterAudio or sets a property on its Instance, then calls Finish so PlayMaker treats the action
 * as done. Reset restores each action's fields to its defaults. The seven bus actions share the
 * same two fields, validation and all-buses loop, and differ only in which MasterAudio bus method
 * they call.
 */
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    [HutongGames.PlayMaker.Tooltip("Mute all Audio in a Bus in Master Audio")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioBusMute : HutongGames.PlayMaker.FsmStateAction
    {
        /// <summary>
        /// When true, this flag takes precedence over busName; the name is ignored even if it is
        /// filled in.
        /// </summary>
        [HutongGames.PlayMaker.Tooltip("Check this to perform action on all Buses")]
        public HutongGames.PlayMaker.FsmBool allBuses;

        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Bus")]
        public HutongGames.PlayMaker.FsmString busName;

        public override void OnEnter()
        {
            // Valid input needs either the all-buses flag or a non-empty name. With neither, the
            // error is logged and the method returns before Finish, so the action is never marked
            // finished and the state does not complete through it.
            if (!allBuses.Value && string.IsNullOrEmpty(busName.Value))
            {
                UnityEngine.Debug.LogError("You must either check 'All Buses' or enter the Bus Name");
                return;
            }

            if (allBuses.Value)
            {
                // Reads the bus names MasterAudio holds at runtime at the moment the state is
                // entered, so buses added later are not affected. With three buses this makes
                // three MuteBus calls in list order; with none it makes no call but still
                // finishes.
                var names = MasterAudio.RuntimeBusNames;
                for (var i = 0; i < names.Count; i++)
                {
                    MasterAudio.MuteBus(names[i]); 
                }
            }
            else
            {
                MasterAudio.MuteBus(busName.Value);
            }


            // Finish is reached from both branches, so a valid action completes in the same frame
            // it is entered.
            Finish();
        }

        public override void Reset()
        {
            // PlayMaker converts bool and string to FsmBool and FsmString implicitly, so these
            // lines replace the fields with fresh objects. The defaults select single-bus mode
            // with an empty name, which fails validation until a name is entered or the flag is
            // set.
            allBuses = false;
            busName = string.Empty;
        }
    }

    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    [HutongGames.PlayMaker.Tooltip("Pause all Audio in a Bus in Master Audio")]
    public class MasterAudioBusPause : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.Tooltip("Check this to perform action on all Buses")]
        public HutongGames.PlayMaker.FsmBool allBuses;

        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Bus")]
        public HutongGames.PlayMaker.FsmString busName;

        public override void OnEnter()
        {
            if (!allBuses.Value && string.IsNullOrEmpty(busName.Value))
            {
                UnityEngine.Debug.LogError("You must either check 'All Buses' or enter the Bus Name");
                return;
            }
            // Flag set: PauseBus is called once per runtime bus name, and any entered busName is
            // ignored.
            if (allBuses.Value)
            {
                var names = MasterAudio.RuntimeBusNames;
                for (var i = 0; i < names.Count; i++)
                {
                    MasterAudio.PauseBus(names[i]);
                }
            }
            else
            {
                MasterAudio.PauseBus(busName.Value);
            }

            Finish();
        }

        public override void Reset()
        {
            allBuses = false;
            busName = string.Empty;
        }
    }

    [HutongGames.PlayMaker.Tooltip("Solo all Audio in a Bus in Master Audio")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioBusSolo : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.Tooltip("Check this to perform action on all Buses")]
        public HutongGames.PlayMaker.FsmBool allBuses;

        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Bus")]
        public HutongGames.PlayMaker.FsmString busName;

        public override void OnEnter()
        {
            if (!allBuses.Value && string.IsNullOrEmpty(busName.Value))
            {
                UnityEngine.Debug.LogError("You must either check 'All Buses' or enter the Bus Name");
                return;
            }
            // With the flag set, SoloBus is called for every runtime bus in turn.
            if (allBuses.Value)
            {
                var names = MasterAudio.RuntimeBusNames;
                for (var i = 0; i < names.Count; i++)
                {
                    MasterAudio.SoloBus(names[i]);
                }
            }
            else
            {
                MasterAudio.SoloBus(busName.Value);
            }

            Finish();
        }

        public override void Reset()
        {
            allBuses = false;
            busName = string.Empty;
        }
    }

    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    [HutongGames.PlayMaker.Tooltip("Stop all Audio in a Bus in Master Audio")]
    public class MasterAudioBusStop : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.Tooltip("Check this to perform action on all Buses")]
        public HutongGames.PlayMaker.FsmBool allBuses;

        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Bus")]
        public HutongGames.PlayMaker.FsmString busName;

        public override void OnEnter()
        {
            if (!allBuses.Value && string.IsNullOrEmpty(busName.Value))
            {
                UnityEngine.Debug.LogError("You must either check 'All Buses' or enter the Bus Name");
                return;
            }

            // The all-buses branch issues one StopBus call per runtime name, and an empty bus list
            // leads straight to Finish.
            if (allBuses.Value)
            {
                var names = MasterAudio.RuntimeBusNames;
                for (var i = 0; i < names.Count; i++)
                {
                    MasterAudio.StopBus(names[i]);
                }
            }
            else
            {
                MasterAudio.StopBus(busName.Value);
            }

            Finish();
        }

        public override void Reset()
        {
            allBuses = false;
            busName = string.Empty;
        }
    }

    [HutongGames.PlayMaker.Tooltip("Unmute all Audio in a Bus in Master Audio")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioBusUnmute : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.Tooltip("Check this to perform action on all Buses")]
        public HutongGames.PlayMaker.FsmBool allBuses;

        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Bus")]
        public HutongGames.PlayMaker.FsmString busName;

        public override void OnEnter()
        {
            if (!allBuses.Value && string.IsNullOrEmpty(busName.Value))
            {
                UnityEngine.Debug.LogError("You must either check 'All Buses' or enter the Bus Name");
                return;
            }

            // UnmuteBus is called for each runtime bus when the flag is set, otherwise only for
            // the entered name.
            if (allBuses.Value)
            {
                var names = MasterAudio.RuntimeBusNames;
                for (var i = 0; i < names.Count; i++)
                {
                    MasterAudio.UnmuteBus(names[i]);
                }
            }
            else
            {
                MasterAudio.UnmuteBus(busName.Value);
            }

            Finish();
        }

        public override void Reset()
        {
            allBuses = false;
            busName = string.Empty;
        }
    }

    [HutongGames.PlayMaker.Tooltip("Unpause all Audio in a Bus in Master Audio")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioBusUnpause : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.Tooltip("Check this to perform action on all Buses")]
        public HutongGames.PlayMaker.FsmBool allBuses;

        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Bus")]
        public HutongGames.PlayMaker.FsmString busName;

        public override void OnEnter()
        {
            if (!allBuses.Value && string.IsNullOrEmpty(busName.Value))
            {
                UnityEngine.Debug.LogError("You must either check 'All Buses' or enter the Bus Name");
                return;
            }

            // The flag selects UnpauseBus for every runtime bus name; otherwise only busName is
            // unpaused.
            if (allBuses.Value)
            {
                var names = MasterAudio.RuntimeBusNames;
                for (var i = 0; i < names.Count; i++)
                {
                    MasterAudio.UnpauseBus(names[i]);
                }
            }
            else
            {
                MasterAudio.UnpauseBus(busName.Value);
            }

            Finish();
        }

        public override void Reset()
        {
            allBuses = false;
            busName = string.Empty;
        }
    }

    [HutongGames.PlayMaker.Tooltip("Unsolo all Audio in a Bus in Master Audio")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioBusUnsolo : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.Tooltip("Check this to perform action on all Buses")]
        public HutongGames.PlayMaker.FsmBool allBuses;

        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Bus")]
        public HutongGames.PlayMaker.FsmString busName;

        public override void OnEnter()
        {
            if (!allBuses.Value && string.IsNullOrEmpty(busName.Value))
            {
                UnityEngine.Debug.LogError("You must either check 'All Buses' or enter the Bus Name");
                return;
            }

            // When the flag is set, UnsoloBus is applied to each runtime bus in list order.
            if (allBuses.Value)
            {
                var names = MasterAudio.RuntimeBusNames;
                for (var i = 0; i < names.Count; i++)
                {
                    MasterAudio.UnsoloBus(names[i]);
                }
            }
            else
            {
                MasterAudio.UnsoloBus(busName.Value);
            }

            Finish();
        }

        public override void Reset()
        {
            allBuses = false;
            busName = string.Empty;
        }
    }

    [HutongGames.PlayMaker.Tooltip("Add a Sound Group in Master Audio to the list of sounds that cause music ducking.")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioDuckingAddGroup : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.RequiredField]
        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Sound Group")]
        public HutongGames.PlayMaker.FsmString soundGroupName;

        /// <summary>
        /// A fraction from 0 to 1, as bounded by the inspector slider; 0.5 means unducking begins
        /// halfway through the sound.
        /// </summary>
        [HutongGames.PlayMaker.RequiredField]
        [HutongGames.PlayMaker.Tooltip("Percentage of sound played to start unducking")]
        [HutongGames.PlayMaker.HasFloatSlider(0.0f, 1.0f)]
        public HutongGames.PlayMaker.FsmFloat beginUnduck;

        /// <summary>
        /// Unlike the bus actions, this performs no validation of its own. RequiredField acts in
        /// the editor, and OnEnter forwards both values as they stand before finishing.
        /// </summary>
        public override void OnEnter()
        {
            MasterAudio.AddSoundGroupToDuckList(soundGroupName.Value, beginUnduck.Value);
            Finish();
        }

        public override void Reset()
        {
            soundGroupName = string.Empty;
            // The default unduck point is 0.5 unless a MasterAudio instance exists when Reset
            // runs, in which case that instance's defaultRiseVolStart is used. For example, if
            // that value is 0.3, a reset action starts at 0.3 rather than 0.5.
            var newValue = 0.5f;
            var ma = MasterAudio.Instance;

            if (ma != null)
            {
                newValue = ma.defaultRiseVolStart;
            }
            beginUnduck = newValue;
        }
    }

    [HutongGames.PlayMaker.Tooltip("Remove a Sound Group in Master Audio from the list of sounds that cause music ducking.")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioDuckingRemoveGroup : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.RequiredField]
        [HutongGames.PlayMaker.Tooltip("Name of Master Audio Sound Group")]
        public HutongGames.PlayMaker.FsmString soundGroupName;

        public override void OnEnter()
        {
            // The group name is passed through unchanged, and the action finishes immediately
            // afterwards.
            MasterAudio.RemoveSoundGroupFromDuckList(soundGroupName.Value);
            Finish();
        }

        public override void Reset()
        {
            soundGroupName = string.Empty;
        }
    }

    [HutongGames.PlayMaker.Tooltip("Turn music ducking on or off in Master Audio.")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioDuckingToggle : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.RequiredField]
        [HutongGames.PlayMaker.Tooltip("Check this to enable ducking, uncheck it to disable ducking.")]
        public HutongGames.PlayMaker.FsmBool enableDucking;

        public override void OnEnter()
        {
            // Sets the property on MasterAudio.Instance rather than calling a static method, so a
            // MasterAudio instance must exist when the state is entered.
            MasterAudio.Instance.EnableMusicDucking = enableDucking.Value;
            Finish();
        }

        public override void Reset()
        {
            // Resets to ducking disabled, so a newly added action turns ducking off unless the box
            // is checked.
            enableDucking = false;
        }
    }

    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    [HutongGames.PlayMaker.Tooltip("Mute all sound effects and Playlists in Master Audio.")]
    public class MasterAudioEverythingMute : HutongGames.PlayMaker.FsmStateAction
    {
        public override void OnEnter()
        {
            MasterAudio.MuteEverything();
            Finish();
        }

        public override void Reset()
        {
        }
    }

    [HutongGames.PlayMaker.Tooltip("Pause all sound effects and Playlists in Master Audio.")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioEverythingPause : HutongGames.PlayMaker.FsmStateAction
    {
        public override void OnEnter()
        {
            MasterAudio.PauseEverything();
            Finish();
        }

        public override void Reset()
        {
        }
    }

    [HutongGames.PlayMaker.Tooltip("Stop all sound effects and Playlists in Master Audio.")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioEverythingStop : HutongGames.PlayMaker.FsmStateAction
    {
        public override void OnEnter()
        {
            MasterAudio.StopEverything();
            Finish();
        }

        public override void Reset()
        {

        }
    }

    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    [HutongGames.PlayMaker.Tooltip("Unmute all sound effects and Playlists in Master Audio.")]
    public class MasterAudioEverythingUnmute : HutongGames.PlayMaker.FsmStateAction
    {
        public override void OnEnter()
        {
            MasterAudio.UnmuteEverything();
            Finish();
        }

        public override void Reset()
        {
        }
    }


    [HutongGames.PlayMaker.Tooltip("Unpause all sound effects and Playlists in Master Audio.")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioEverythingUnpause : HutongGames.PlayMaker.FsmStateAction
    {
        public override void OnEnter()
        {
            MasterAudio.UnpauseEverything();
            Finish();
        }

        public override void Reset()
        {
        }
    }

    [HutongGames.PlayMaker.Tooltip("Fire a Custom Event in Master Audio")]
    [HutongGames.PlayMaker.ActionCategory(HutongGames.PlayMaker.ActionCategory.Audio)]
    public class MasterAudioFireCustomEvent : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.RequiredField]
        [HutongGames.PlayMaker.Tooltip("The Custom Event (defined in Master Audio prefab) to fire.")]
        public HutongGames.PlayMaker.FsmString customEventName;

        [HutongGames.PlayMaker.Tooltip("The origin point of the Custom Event")]
        public HutongGames.PlayMaker.FsmVector3 eventOriginPoint;

        public override void OnEnter()
        {
            // Both values are read at entry and passed straight to FireCustomEvent; this action
            // does not check whether the event name exists.
            MasterAudio.FireCustomEvent(customEventName.Value, eventOriginPoint.Value);
            Finish();
        }

        public override void Reset()
        {
            customEventName = string.Empty;
            // A new FsmVector3 replaces any shared or previously assigned variable, so a reset
            // action no longer refers to an old origin.
            eventOriginPoint = new HutongGames.PlayMaker.FsmVector3();
        }
    }
}
