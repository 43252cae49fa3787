/*
 * Abstract Playmaker action that reads a public property, chosen by name, from an object supplied
 * by a subclass and copies it into an int, float, bool or string FSM variable. A subclass
 * implements SetupSource to assign sourceObject; DoSetup then looks the property up by name on
 * sourceType, which Reset sets to T. OnEnter runs setup and one read, and finishes unless
 * everyFrame is set. With everyFrame, OnUpdate re-reads each frame and repeats setup whenever the
 * source has become null.
 */
using HutongGames.PlayMaker;
using System;
using System.Reflection;

namespace Wellezo.Casino.Unity.Playmaker
{
	public abstract class GetValueFromObject<T> : FsmStateAction
	{
		[Tooltip("Name of the property to get")]
		public string propertyName;

		[ActionSection("Store Result")]
		[Tooltip("Store the result of the method call.")]
		[UIHint(UIHint.Variable)]
		public FsmVar storeResult;

		[Tooltip("Re-get the result every frame")]
		public bool everyFrame;

		/// <summary>
		/// Set by the subclass in SetupSource; a null value makes OnEnter log and finish, and makes
		/// OnUpdate retry setup.
		/// </summary>
		protected T sourceObject { get; set; }
		protected PropertyInfo sourceProperty { get; private set; }
		protected Type sourceType { get; private set; }

		public override void Reset()
		{
			storeResult = null;
			everyFrame = false;
			sourceType = typeof(T);
		}

		public override void OnEnter()
		{
			DoSetup();

			if(sourceObject == null)
			{
				this.LogErrorWithContext("[GetValueFromObject]: Tried to get value with propertyName={0} and sourceType={1}, but the source object is null.", propertyName, sourceType);
				Finish();
				return;
			}
			
			DoGetValue();

			if(!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			// Maybe the player could have exited the game and reloaded or some other behavior occured where this is necessary.
			// Otherwise, very dangerous to run each frame if they are player objects...
			if(sourceObject == null)
			{
				DoSetup();
			}

			DoGetValue();
		}

		abstract protected void SetupSource();

		private void DoSetup()
		{
			SetupSource();
			// Type.GetProperty matches public properties by name and returns null when none
			// matches, which DoGetValue asserts against.
			sourceProperty = sourceType.GetProperty(propertyName);
		}

		private void DoGetValue()
		{
			if(sourceObject == null)
			{
				return;
			}

			this.AssertTrueWithContext(sourceProperty != null, "this.sourceProperty was null");
			if(sourceProperty == null)
			{
				return;
			}

			// Only exact type pairs copy a value: int from int or from a long no larger than
			// Int32.MaxValue, float from float, and bool from bool. A string variable takes any
			// property through ToString, with null becoming empty. Any other pairing leaves the
			// variable unchanged and logs an error; a long of 3000000000 logs instead of storing.
			Type variableType = storeResult.RealType;

			bool usedCastFallback = false;
			if(variableType == typeof(int))
			{
				if(sourceProperty.PropertyType == typeof(int))
				{
					storeResult.SetValue((int)sourceProperty.GetValue(sourceObject, null));
				}
				else if(sourceProperty.PropertyType == typeof(long))
				{
				    long sourcePropertyValue = (long)sourceProperty.GetValue(sourceObject, null);
                    if (sourcePropertyValue > (long)Int32.MaxValue)
                    {
                        usedCastFallback = true;
                    }
                    else
                    {
                        storeResult.SetValue((int)sourcePropertyValue);
                    }
				}
				else
				{
					usedCastFallback = true;
				}
			}
			else if(variableType == typeof(float))
			{
				if(sourceProperty.PropertyType == typeof(float))
				{
					storeResult.SetValue((float)sourceProperty.GetValue(sourceObject, null));
				}
				else
				{
					usedCastFallback = true;
				}
			}
			else if(variableType == typeof(bool))
			{
				if(sourceProperty.PropertyType == typeof(bool))
				{
					storeResult.SetValue((bool)sourceProperty.GetValue(sourceObject, null));
				}
				else
				{
					usedCastFallback = true;
				}
			}
			else if(variableType == typeof(string))
			{
				object sourcePropertyObject = sourceProperty.GetValue(sourceObject, null);
				storeResult.SetValue(sourcePropertyObject != null ? sourcePropertyObject.ToString() : string.Empty);
			}
			else
			{
				usedCastFallback = true;
			}

			if(usedCastFallback)
			{
				this.LogErrorWithContext("GetValueFromObject<{0}>: sourceType={1} does not match variableType={2}", sourceType, variableType, sourceProperty.PropertyType);
			}
		}
	}
}
