// Stands in for PlayMaker's FsmVariables (HutongGames.PlayMaker): the named variables of one FSM
// (or of PlayMakerGlobals), in plain lists that a view description or a test fills.
// FindFsmX answers null for a missing name; GetFsmX adds the missing variable, so a value written
// through it is kept and seen by the FSM's actions.
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmVariables
    {
        public List<FsmFloat> floatVariables = new List<FsmFloat>();
        public List<FsmInt> intVariables = new List<FsmInt>();
        public List<FsmBool> boolVariables = new List<FsmBool>();
        public List<FsmString> stringVariables = new List<FsmString>();
        public List<FsmGameObject> gameObjectVariables = new List<FsmGameObject>();
        public List<FsmObject> objectVariables = new List<FsmObject>();
        public List<FsmVector3> vector3Variables = new List<FsmVector3>();

        /// <summary>
        /// A new array is built on each call in this stub, unlike PlayMaker, whose property hands
        /// back the array the variables are kept in. Putting another variable into a slot of it
        /// here changes nothing, though the variables it holds are the same objects the FSM uses.
        /// </summary>
        public FsmGameObject[] GameObjectVariables
        {
            get { return gameObjectVariables.ToArray(); }
        }

        /// <summary>The variable of that name, of any type; null when there is none.</summary>
        public NamedVariable GetVariable(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (System.Collections.IEnumerable list in AllLists())
            {
                foreach (NamedVariable variable in list)
                {
                    if (variable != null && variable.Name == name)
                    {
                        return variable;
                    }
                }
            }
            return null;
        }

        public FsmFloat FindFsmFloat(string name) { return Find(floatVariables, name); }

        public FsmInt FindFsmInt(string name) { return Find(intVariables, name); }

        public FsmBool FindFsmBool(string name) { return Find(boolVariables, name); }

        public FsmString FindFsmString(string name) { return Find(stringVariables, name); }

        public FsmGameObject FindFsmGameObject(string name) { return Find(gameObjectVariables, name); }

        public FsmObject FindFsmObject(string name) { return Find(objectVariables, name); }

        public FsmInt GetFsmInt(string name) { return Get(intVariables, name); }

        public FsmBool GetFsmBool(string name) { return Get(boolVariables, name); }

        public FsmString GetFsmString(string name) { return Get(stringVariables, name); }

        public FsmGameObject GetFsmGameObject(string name) { return Get(gameObjectVariables, name); }

        private System.Collections.IEnumerable[] AllLists()
        {
            return new System.Collections.IEnumerable[]
            {
                floatVariables, intVariables, boolVariables, stringVariables,
                gameObjectVariables, objectVariables, vector3Variables
            };
        }

        private static T Find<T>(List<T> list, string name) where T : NamedVariable
        {
            foreach (T variable in list)
            {
                if (variable != null && variable.Name == name)
                {
                    return variable;
                }
            }
            return null;
        }

        private static T Get<T>(List<T> list, string name) where T : NamedVariable, new()
        {
            T variable = Find(list, name);
            if (variable == null)
            {
                variable = new T();
                variable.Name = name;
                list.Add(variable);
            }
            return variable;
        }
    }
}
