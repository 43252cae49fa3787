using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// A layer of the screen (background, game, HUD, popup) whose panels are drawn at one depth.
    /// Each panel under the view keeps the depth it was given in the prefab, and the view adds its
    /// own depth on top, so SetViewDepth(200) puts a panel of depth 3 at 203. Objects created
    /// later (cards, loaded prefabs) join the view through Attach and leave it through Detach.
    /// </summary>
    public class View : Behavior
    {
        private int viewDepth;

        /// <summary>
        /// Panel -> the depth it had before it joined the view.
        /// </summary>
        private readonly Dictionary<UIPanel, int> panelBaseDepths = new Dictionary<UIPanel, int>();

        public int depth
        {
            get { return viewDepth; }
        }

        /// <summary>
        /// The view's own children join it at once; subclasses set their depth after this.
        /// </summary>
        public virtual void Awake()
        {
            Attach(gameObject);
        }

        public void SetViewDepth(int depth)
        {
            viewDepth = depth;

            List<UIPanel> destroyed = new List<UIPanel>();
            foreach (KeyValuePair<UIPanel, int> entry in panelBaseDepths)
            {
                if (entry.Key == null)
                {
                    destroyed.Add(entry.Key);
                    continue;
                }
                entry.Key.depth = entry.Value + viewDepth;
            }

            foreach (UIPanel panel in destroyed)
            {
                panelBaseDepths.Remove(panel);
            }
        }

        /// <summary>
        /// Every panel under the object (inactive ones too) is moved to the view's depth. A panel
        /// that already belongs to the view is left as it is.
        /// </summary>
        public void Attach(GameObject target)
        {
            if (target == null)
            {
                Singleton<Log>.instance.Warning("View.Attach called with a null object on view={0}", name);
                return;
            }

            foreach (UIPanel panel in target.GetComponentsInChildren<UIPanel>(true))
            {
                if (panelBaseDepths.ContainsKey(panel))
                {
                    continue;
                }

                panelBaseDepths[panel] = panel.depth;
                panel.depth = panel.depth + viewDepth;
            }
        }

        /// <summary>
        /// The object's panels get back the depth they had before Attach.
        /// </summary>
        public void Detach(GameObject target)
        {
            if (target == null)
            {
                return;
            }

            foreach (UIPanel panel in target.GetComponentsInChildren<UIPanel>(true))
            {
                int baseDepth;
                if (panelBaseDepths.TryGetValue(panel, out baseDepth))
                {
                    panel.depth = baseDepth;
                    panelBaseDepths.Remove(panel);
                }
            }
        }
    }
}
