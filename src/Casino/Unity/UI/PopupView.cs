
/*
 * Popup views set their view depth to 0 in Awake, after base initialization.
 */
namespace Wellezo.Casino.Unity.UI
{
	public class PopupView : View
	{
		private const int Depth = 0;

		public override void Awake()
		{
			base.Awake();
			SetViewDepth(0);
		}
	}
}
