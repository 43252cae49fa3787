/*
 * Pay line whose active state comes from a local flag, which is set directly or "silently".
 */
using Wellezo.Casino.Unity;
using UnityEngine;
using Wellezo.Casino;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class ActivePayLine : PayLine
    {
        bool internalIsLineActive = false;

		protected override bool isLineActive
        {
            get { return this.internalIsLineActive; }
        }

        /// <summary>
        /// Unlike SetLineActive, this also sets the inherited previouslyActive flag.
        /// </summary>
        public void SetLineActiveSilently() 
		{
			this.previouslyActive = true;
			this.internalIsLineActive = true;		
		}
	
		public void SetLineActive(bool active) 
		{
			this.internalIsLineActive = active;		
		}

    }
}
