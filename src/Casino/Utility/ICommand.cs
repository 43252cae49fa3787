/*
 * Command contract whose Execute takes a callback that receives a bool.
 */
using System;

namespace Wellezo.Casino.Utility
{
	public interface ICommand
	{
		void Execute(Action<bool> onComplete);
	}
}
