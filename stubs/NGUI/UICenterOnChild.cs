// Stands in for NGUI's UICenterOnChild: springs the scroll view above it so that a chosen child
// sits at the centre of the view, remembers that child, and calls onFinished when the spring
// stops.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;

    private GameObject mCenteredObject;

    public GameObject centeredObject
    {
        get { return mCenteredObject; }
    }

    public void CenterOn(Transform target)
    {
        UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel panel = scrollView == null ? null : scrollView.panel;
        if (panel == null || target == null)
        {
            return;
        }
        Transform panelTransform = panel.transform;
        Vector3[] corners = panel.worldCorners;
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
        Vector3 offset = panelTransform.InverseTransformPoint(target.position) - panelTransform.InverseTransformPoint(center);
        if (!scrollView.MovesHorizontally)
        {
            offset.x = 0f;
        }
        if (!scrollView.MovesVertically)
        {
            offset.y = 0f;
        }
        offset.z = 0f;
        mCenteredObject = target.gameObject;
        SpringPanel.Begin(panel.gameObject, panelTransform.localPosition - offset, springStrength).onFinished = onFinished;
    }
}
