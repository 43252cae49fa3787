/*
 * Contract to read the stored Classic login credentials as a string and to delete them.
 */
using UnityEngine;

namespace Wellezo.Poker.Features.ClassicXPromo
{
	public interface IClassicXPromoDriver
	{
		string ReadClassicLoginCredentials();
		void DeleteClassicLoginCredentials();
	}
}
